using System.Web.UI;
using Telsalin; // Needed to refer to the ToTelsalin type

#pragma warning disable 1591 // Ignore "Missing XML comment for publicly visible type or member"

namespace DalvaTia
{
    /// <summary>
    /// Registers itself with the bridge once per class and passes rendering on to the base control.
    /// </summary>
    public partial class SimpleCtl : System.Web.UI.Control
    {
        // Static field to hold the ToTelsalin object. It is instantiated in the
        // static constructor below.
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


        /// <summary>
        /// Called last in the static constructor, so staticBridge is already set when it runs.
        /// </summary>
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
        static SimpleCtl()
        {
            // Force use of the loading mechanism (forbid linker optimisation)
            // Access it to force the static constructor to run
            _ = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;

            // Create the ToTelsalin object
            staticBridge = new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(), "temp", "DalvaTia.SimpleCtl", 1, typeof(SimpleCtl), null, null, null);

            // Runs only after staticBridge has been assigned.
            InitializeStatic();
        }

    }
}

#pragma warning restore 1591 // Restore "Missing XML comment for publicly visible type or member'"
