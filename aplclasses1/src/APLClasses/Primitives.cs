/*
 * The static constructor touches the bridge loader, then builds the single shared ToTelsalin
 * bridge for APLClasses.Primitives in aplclasses1. Both setup hooks are empty.
 */
using System;
using System.Reflection;

namespace APLClasses
{
    public partial class Primitives : IDisposable
    {
        private int GetHandle()
        {
            return handle;
        }

        private void InstanceSetup()
        {
        }

        private static void StaticSetup()
        {
        }

        static Primitives()
        {
            // Reading this static field runs the loader's static constructor before the bridge is
            // built.
            _ = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;

            staticBridge = new ToTelsalin(Assembly.GetExecutingAssembly(), "aplclasses1", "APLClasses.Primitives", 1, typeof(Primitives), null, null, null);
            StaticSetup();
        }
    }
}
