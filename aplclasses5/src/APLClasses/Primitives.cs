namespace APLClasses
{
    using System;
    using System.Reflection;
    using Telsalin;

    public partial class Primitives: IDisposable
    {
        private int __nb4e08a37812e71d5a920cacb() { return handle; }

        private void InitializeInstance() {}

        private static void InitializeStatic() {
        }

        /// <summary>
        /// Runs once before first use of Primitives; reading the loader field first makes sure
        /// Telsalin.TelsalinLocalBridgeLoader is initialized before the bridge object is built.
        /// </summary>
        static Primitives()
        {
            _ = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;
            // Binds this class to the interpreter by assembly and type name; the strings must
            // match the assembly and class names.
            staticBridge = new ToTelsalin(Assembly.GetExecutingAssembly(), "aplclasses5", "APLClasses.Primitives", 1, typeof(Primitives), null, null, null);
            InitializeStatic();
        }
    }
}
