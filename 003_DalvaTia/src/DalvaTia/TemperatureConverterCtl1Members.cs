namespace DalvaTia
{
    public partial class TemperatureConverterCtl1
    {
        public TemperatureConverterCtl1()
        {
            p = o;
            q = p.InstanceCreate(this, null);
            s();
        }

        /// <summary>
        /// The APL CreateChildControls builds the boxes and buttons.
        /// </summary>
        protected override void CreateChildControls()
        {
            p.Call("CreateChildControls", null, __nb4e08a37812e71d5a920cacb(), 0, null, null, false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (!r)
            {
                r = true;
                p.InstanceRelease(q);
            }
            base.Dispose();
        }
    }
}
