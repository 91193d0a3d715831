/*
 * Holds an internal static assembly reference, which is null until something assigns it.
 */
namespace Telsalin
{
    public class TelsalinLocalBridgeLoader
    {
        internal static System.Reflection.Assembly BridgeAssembly;

        static TelsalinLocalBridgeLoader()
        {
        }
    }
}
