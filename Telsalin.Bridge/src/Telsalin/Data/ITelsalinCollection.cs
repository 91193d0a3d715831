/*
 * Declares how a data-bound collection is initialised from interface pointers, exposes its handler
 * and pick vector, and passes inner changes to a parent.
 */
using Telsalin.Interop;
using Telsalin.TypeConverters;

namespace Telsalin.Data
{
    public interface ITelsalinCollection
    {
        unsafe void Init(sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info);
        DataBoundHandler GetHandler();
        unsafe int GetPickVector(int* pick);
        ITelsalinCollection GetParentCollection();
        void SetParentCollection(ITelsalinCollection value);
        void InnerCollectionChanged(InnerCollectionChangedArgs args);
    }
}
