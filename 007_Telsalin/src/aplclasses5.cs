namespace Telsalin
{
    using System;
    using System.Reflection;

    public class TelsalinLocalBridgeLoader
    {
        internal static Assembly a = null;
    }
}

namespace APLClasses
{
    using System;
    using System.Reflection;
    using Telsalin;

    public partial class Primitives: IDisposable
    {
        private int __nb4e08a37812e71d5a920cacb() { return d; }

        private void f() {}

        private static void g() {
        }

        /// <summary>
        /// Runs once before first use of Primitives; reading the loader field first makes sure
        /// Telsalin.TelsalinLocalBridgeLoader is initialized before the bridge object is built.
        /// </summary>
        static Primitives()
        {
            Assembly _ = Telsalin.TelsalinLocalBridgeLoader.a;
            // Binds this class to the interpreter by assembly and type name; the strings must
            // match the assembly and class names.
            b = new ToTelsalin(Assembly.GetExecutingAssembly(), "aplclasses5", "APLClasses.Primitives", 1, typeof(Primitives), null, null, null);
            g();
        }
    }
}
