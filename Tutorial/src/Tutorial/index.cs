/*
 * Defines a control whose type initializer first touches the loader's field, then builds one
 * shared ToTelsalin for the type and runs static setup.
 */
namespace Tutorial
{
    using System.Web.UI;
    using Telsalin;
    using System.Reflection;

    public partial class index : Control
    {

        private static ToTelsalin staticBridge;
        private ToTelsalin instanceBridge;

        private int __nb4e08a37812e71d5a920cacb()
        {
            return handle;
        }
        private int handle;
        private bool disposed;

        private void InitializeInstance()
        {
        }
        private static void InitializeStatic()
        {
        }

        public virtual void __na36643f550c126d906f87486(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        static index()
        {
            // Reading the field makes the loader's static constructor run before the bridge is
            // built; the value itself is discarded.
            _ = Telsalin.TelsalinLocalBridgeLoader.assembly;
            staticBridge = new ToTelsalin(Assembly.GetExecutingAssembly(), "tutorial", "Tutorial.index", 1, typeof(index), null, null, null);
            InitializeStatic();
        }
    }

}
