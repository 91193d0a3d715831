namespace APLClasses
{
    using System;

    public partial class Primitives
    {
        private static ToTelsalin b;
        private ToTelsalin c;
        private int d;
        private bool e;

        /// <summary>
        /// An instance whose IndexGen counts from the index origin IO; the APL constructor refuses
        /// an origin other than 0 or 1.
        /// </summary>
        public Primitives(int IO)
        {
            c = b;
            d = c.InstanceCreate(this, null);
            try
            {
                c.Call("Make", null, d, 1, IO, null, false);
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
            f();
        }

        public int[] IndexGen(int n)
        {
            if (e)
                throw new TelsalinDisposedException("IndexGen");
            return (int[])c.Call("IndexGen", null, __nb4e08a37812e71d5a920cacb(), 1, n, typeof(int[]), false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!e)
            {
                e = true;
                c.InstanceRelease(d);
            }
        }
    }
}
