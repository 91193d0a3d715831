using System.Reflection;
using System.Diagnostics; // needed for DebuggerNonUserCode
#pragma warning disable 1591 // Ignore "Missing XML comment for publicly visible type or member"

namespace Telsalin
{
    /// <summary>
    /// The explicit static constructor keeps this type from being marked beforefieldinit, so the
    /// first read of BridgeAssembly runs it.
    /// </summary>
    [DebuggerNonUserCode]
    public class TelsalinLocalBridgeLoader
    {
        internal static Assembly BridgeAssembly;

        static TelsalinLocalBridgeLoader()
        {
        }
    }
}

#pragma warning restore 1591 // Restore "Missing XML comment for publicly visible type or member'"
