using System.Web.UI;
using Telsalin;

#pragma warning disable 1591 // Ignore "Missing XML comment for publicly visible type or member"

namespace DalvaTia
{
    public partial class TemperatureConverterCtl3 : System.Web.UI.Control, System.Web.UI.IPostBackEventHandler, System.Web.UI.IPostBackDataHandler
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
            base.Render(writer);
        }
        // Event to be actioned by attached function
        public event ExportDelegate Export
        {
             // Removing any handler clears the stored one, whatever value is passed.
             remove { exportHandler = null ; }
             // Calling the remove accessor first clears exportHandler, so only the most recently added handler
             // is ever kept.
             add { Export -= value ; exportHandler = value ; }
        }
        // Raise the event
        public void RaiseExport(object sender, ExportEventArgs e)
        {
            // With no handler attached, raising the event does nothing.
            if (exportHandler == null)return ;
            exportHandler(sender, e);
        }

        // Static constructor. Runs once when the class is first used.
        static TemperatureConverterCtl3()
        {
            // Force use of the loading mechanism (forbid linker optimisation)
            // Access it to force the static constructor to run
            _ = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;

            // Create the ToTelsalin object
            staticBridge = new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(), "temp", "DalvaTia.TemperatureConverterCtl3", 1, typeof(TemperatureConverterCtl3), null, null, null);

            // Runs only after staticBridge has been assigned.
            InitializeStatic();
        }

    }
}

#pragma warning restore 1591 // Restore "Missing XML comment for publicly visible type or member'"
