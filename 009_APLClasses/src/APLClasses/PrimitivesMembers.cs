namespace APLClasses
{
    public partial class Primitives
    {
        private static ToTelsalin b;
        private int d;

        /// <summary>
        /// An instance whose IndexGen counts from the index origin IO.
        /// </summary>
        public Primitives(int IO)
        {
            d = b.InstanceCreate(this, null);
            b.Call("Make", null, d, 1, IO, null, false);
            Cleanup();
        }

        public int[] IndexGen(int n)
        {
            return (int[])b.Call("IndexGen", null, GetInstanceId(), 1, n, typeof(int[]), false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (0 != d)
            {
                b.InstanceRelease(d);
                d = 0;
            }
        }
    }
}
