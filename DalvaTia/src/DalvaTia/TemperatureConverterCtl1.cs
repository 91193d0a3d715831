/*
 * Partial ASP.NET control that, on first use, reads the Telsalin loader's bridge assembly field
 * and then builds one ToTelsalin object for this type before calling its static setup hook. It
 * also exposes the base CreateChildControls through a public virtual method.
 */
using System.Reflection;
using System.Web.UI;
using Telsalin;

#pragma warning disable 1591 // Ignore "Missing XML comment for publicly visible type or member"

namespace DalvaTia
{
    public partial class TemperatureConverterCtl1 : Control, INamingContainer
    {
        private static ToTelsalin staticBridge;
        private ToTelsalin instanceBridge;
        private int handle;
        private bool disposed;

        private int __nb4e08a37812e71d5a920cacb()
        {
           return handle; 
        }

        private void InitializeInstance()
        {
        }
        private static void InitializeStatic()
        {
        }

        // This is for Telsalin's internal use
        public virtual void __nac7420a4893900c70014b52e()
        {
            // Calls Control's own implementation, so any override in this class is skipped.
            base.CreateChildControls();
        }

        static TemperatureConverterCtl1()
        {
            // Force use of the loading mechanism (forbid linker optimisation)
            // Access it to force the static constructor to run
            _ = TelsalinLocalBridgeLoader.BridgeAssembly;

            // Static, so every instance of this control shares this one object.
            staticBridge = new ToTelsalin(Assembly.GetExecutingAssembly(), "temp", "DalvaTia.TemperatureConverterCtl1", 1, typeof(TemperatureConverterCtl1), null, null, null);

            // Runs only after staticBridge has been assigned.
            InitializeStatic();
        }
    }
}


#pragma warning restore 1591 // Restore "Missing XML comment for publicly visible type or member'"
