using System.Web.UI;

namespace DalvaTia
{
    public partial class SimpleCtl
    {
        public SimpleCtl()
        {
            instanceBridge = staticBridge;
            handle = instanceBridge.InstanceCreate(this, null);
            InitializeInstance();
        }

        /// <summary>
        /// The APL Render writes the control.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            instanceBridge.Call("Render", null, __nb4e08a37812e71d5a920cacb(), 1, writer, null, false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                instanceBridge.InstanceRelease(handle);
            }
            base.Dispose();
        }
    }
}
