/*
 * Each Primitives object registers one APL instance on the shared static bridge. IndexGen is
 * forwarded to that instance by its handle, and Dispose releases the instance once.
 */
namespace APLClasses
{
    public partial class Primitives
    {
        private static ToTelsalin staticBridge;
        private int handle;

        public Primitives()
        {
            handle = staticBridge.InstanceCreate(this, null);
            InstanceSetup();
        }

        public int[] IndexGen(int n)
        {
            return (int[])staticBridge.Call("IndexGen", null, GetHandle(), 1, n, typeof(int[]), false);
        }

        /// <summary>
        /// Releases the APL instance; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            // A zeroed handle marks the release as done, so a second Dispose skips
            // InstanceRelease.
            if (0 != handle)
            {
                staticBridge.InstanceRelease(handle);
                handle = 0;
            }
        }
    }
}
