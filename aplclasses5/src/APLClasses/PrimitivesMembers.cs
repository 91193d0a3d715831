namespace APLClasses
{
    using System;

    public partial class Primitives
    {
        private static ToTelsalin staticBridge;
        private ToTelsalin instanceBridge;
        private int handle;
        private bool disposed;

        /// <summary>
        /// An instance whose IndexGen counts from the index origin IO; the APL constructor refuses
        /// an origin other than 0 or 1.
        /// </summary>
        public Primitives(int IO)
        {
            instanceBridge = staticBridge;
            handle = instanceBridge.InstanceCreate(this, null);
            try
            {
                instanceBridge.Call("Make", null, handle, 1, IO, null, false);
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
            InitializeInstance();
        }

        public int[] IndexGen(int n)
        {
            if (disposed)
                throw new TelsalinDisposedException("IndexGen");
            return (int[])instanceBridge.Call("IndexGen", null, __nb4e08a37812e71d5a920cacb(), 1, n, typeof(int[]), false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                instanceBridge.InstanceRelease(handle);
            }
        }
    }
}
