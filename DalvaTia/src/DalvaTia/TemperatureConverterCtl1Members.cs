namespace DalvaTia
{
    public partial class TemperatureConverterCtl1
    {
        public TemperatureConverterCtl1()
        {
            instanceBridge = staticBridge;
            handle = instanceBridge.InstanceCreate(this, null);
            InitializeInstance();
        }

        /// <summary>
        /// The APL CreateChildControls builds the boxes and buttons.
        /// </summary>
        protected override void CreateChildControls()
        {
            instanceBridge.Call("CreateChildControls", null, __nb4e08a37812e71d5a920cacb(), 0, null, null, false);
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
