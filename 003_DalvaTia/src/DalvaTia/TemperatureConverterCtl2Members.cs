using System.Collections.Specialized;
using System.Web.UI;
using Telsalin;

namespace DalvaTia
{
    public partial class TemperatureConverterCtl2
    {
        private static ToTelsalin i;
        private ToTelsalin j;
        private int k;
        private bool l;

        public TemperatureConverterCtl2()
        {
            j = i;
            k = j.InstanceCreate(this, null);
            m();
        }

        /// <summary>
        /// The APL Render writes the boxes and the buttons that post back.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            j.Call("Render", null, __nb4e08a37812e71d5a920cacb(), 1, writer, null, false);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return (bool)j.Call("LoadPostData", null, __nb4e08a37812e71d5a920cacb(), 2, new object[] { postDataKey, postCollection }, typeof(bool), false);
        }

        public void RaisePostDataChangedEvent()
        {
            j.Call("RaisePostDataChangedEvent", null, __nb4e08a37812e71d5a920cacb(), 0, null, null, false);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            j.Call("RaisePostBackEvent", null, __nb4e08a37812e71d5a920cacb(), 1, eventArgument, null, false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (!l)
            {
                l = true;
                j.InstanceRelease(k);
            }
            base.Dispose();
        }
    }
}
