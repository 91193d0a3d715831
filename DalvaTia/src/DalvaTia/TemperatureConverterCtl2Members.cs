using System.Collections.Specialized;
using System.Web.UI;
using Telsalin;

namespace DalvaTia
{
    public partial class TemperatureConverterCtl2
    {
        /// <summary>
        /// Assigned in the static constructor in the other part of this class, before any instance
        /// is created.
        /// </summary>
        private static ToTelsalin staticBridge;
        private ToTelsalin instanceBridge;
        private int handle;
        /// <summary>
        /// Set before InstanceRelease, so a repeated Dispose skips the release but still reaches
        /// base.Dispose.
        /// </summary>
        private bool disposed;

        public TemperatureConverterCtl2()
        {
            instanceBridge = staticBridge;
            handle = instanceBridge.InstanceCreate(this, null);
            InitializeInstance();
        }

        /// <summary>
        /// The APL Render writes the boxes and the buttons that post back.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            instanceBridge.Call("Render", null, __nb4e08a37812e71d5a920cacb(), 1, writer, null, false);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // Both arguments travel in one object[] with the count 2. The result is unboxed to
            // bool, so the cast throws if anything else comes back.
            return (bool)instanceBridge.Call("LoadPostData", null, __nb4e08a37812e71d5a920cacb(), 2, new object[] { postDataKey, postCollection }, typeof(bool), false);
        }

        public void RaisePostDataChangedEvent()
        {
            instanceBridge.Call("RaisePostDataChangedEvent", null, __nb4e08a37812e71d5a920cacb(), 0, null, null, false);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            instanceBridge.Call("RaisePostBackEvent", null, __nb4e08a37812e71d5a920cacb(), 1, eventArgument, null, false);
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
