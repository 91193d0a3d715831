using System;
using System.Reflection;

namespace Telsalin
{
    public class TelsalinLocalBridgeLoader
    {
        /// <summary>
        /// Holds the loaded bridge assembly; it stays null until something assigns it.
        /// </summary>
        internal static Assembly BridgeAssembly = null;

        static TelsalinLocalBridgeLoader()
        {
        }

        public TelsalinLocalBridgeLoader()
        {
        }
    }
}

namespace APLClasses
{
    public partial class Primitives : IDisposable
    {
        private int ReadD()
        {
            return d;
        }

        private void InstanceSetup()
        {
        }

        private static void StaticSetup()
        {
        }

        static Primitives()
        {
            object aplclasses_internal = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;

            // Runs once, on first use of Primitives, registering this assembly, the name
            // "aplclasses1" and the type APLClasses.Primitives with the bridge before StaticSetup
            // runs.
            b = new ToTelsalin(Assembly.GetExecutingAssembly(), "aplclasses1", "APLClasses.Primitives", 1, typeof(Primitives), null, null, null);
            StaticSetup();
        }
    }
}
