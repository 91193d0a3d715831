/*
 * Static setup touches the bridge loader first, then creates one shared static bridge for this
 * type, then runs an empty static initialization hook.
 */
namespace APLClasses
{
    public partial class Primitives: System.IDisposable
    {
        private int GetInstanceId()
        {
            return handle;
        }
        private void InitializeInstance() { }
        private static void InitializeStatic() { }

        static Primitives()
        {
            // Reading this field makes the loader's static constructor run before the bridge is
            // built; the discard keeps only that side effect.
            _ = Telsalin.TelsalinLocalBridgeLoader.BridgeAssembly;
            staticBridge = new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(), "aplclasses2", "APLClasses.Primitives", 1, typeof(Primitives), null, null, null);
            InitializeStatic();
        }
    }
}
