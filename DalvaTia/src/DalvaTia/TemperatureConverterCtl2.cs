using System.Web.UI;
using Telsalin;

#pragma warning disable 1591 // Ignore "Missing XML comment for publicly visible type or member"

namespace DalvaTia
{
    public partial class TemperatureConverterCtl2 : System.Web.UI.Control, System.Web.UI.IPostBackEventHandler, System.Web.UI.IPostBackDataHandler
    {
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
        public virtual void __na36643f550c126d906f87486(System.Web.UI.HtmlTextWriter writer)
        {
            // Lets the bridge fall back to the standard Web Forms rendering of this control.
            base.Render(writer);
        }

        // Static constructor. Runs once when the class is first used.
        static TemperatureConverterCtl2()
        {
            // Force use of the loading mechanism (forbid linker optimisation)
            // Access it to force the static constructor to run
            _ = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;

            // Create the ToTelsalin object
            staticBridge = new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(), "temp", "DalvaTia.TemperatureConverterCtl2", 1, typeof(TemperatureConverterCtl2), null, null, null);

            // Called last in the static constructor, so staticBridge is already set when it runs.
            InitializeStatic();
        }

    }
}

#pragma warning restore 1591 // Restore "Missing XML comment for publicly visible type or member'"
