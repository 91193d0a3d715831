/*
 * Holds a bridge assembly reference, which starts as null, and both constructors are empty.
 */
using System.Reflection;

namespace Telsalin
{
    public class TelsalinLocalBridgeLoader
    {
        internal static Assembly BridgeAssembly = null;

        static TelsalinLocalBridgeLoader()
        {
        }

        public TelsalinLocalBridgeLoader()
        {
        }
    }
}
