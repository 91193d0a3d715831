namespace APLClasses
{
    public partial class Primitives
    {
        private static ToTelsalin b;
        private int d;

        public Primitives()
        {
            d = b.InstanceCreate(this, null);
            InstanceSetup();
        }

        public int[] IndexGen(int n)
        {
            return (int[])b.Call("IndexGen", null, ReadD(), 1, n, typeof(int[]), false);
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
