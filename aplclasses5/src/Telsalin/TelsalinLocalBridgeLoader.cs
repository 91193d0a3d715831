/*
 * Holds only BridgeAssembly, which starts as null and is not set here.
 */
namespace Telsalin
{
    using System;
    using System.Reflection;

    public class TelsalinLocalBridgeLoader
    {
        internal static Assembly BridgeAssembly = null;
    }
}
