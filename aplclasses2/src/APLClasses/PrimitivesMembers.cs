namespace APLClasses
{
    public partial class Primitives
    {
        private static ToTelsalin staticBridge;
        private int handle;

        /// <summary>
        /// An instance whose IndexGen counts from the index origin IO.
        /// </summary>
        public Primitives(int IO)
        {
            handle = staticBridge.InstanceCreate(this, null);
            staticBridge.Call("Make", null, handle, 1, IO, null, false);
            InitializeInstance();
        }

        public int[] IndexGen(int n)
        {
            return (int[])staticBridge.Call("IndexGen", null, GetInstanceId(), 1, n, typeof(int[]), false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (0 != handle)
            {
                staticBridge.InstanceRelease(handle);
                handle = 0;
            }
        }
    }
}
