using System;
using Telsalin;
namespace APLClasses
{
  public partial class Primitives : IDisposable
  {
    static Primitives()
    {
      // Reading this field runs the loader's static initialization before ToTelsalin is constructed.
      _ = TelsalinLocalBridgeLoader.BridgeAssembly;
      staticTelsalinInstanceReference = new ToTelsalin(System.Reflection.Assembly.GetExecutingAssembly(), "aplclasses6", "APLClasses.Primitives", 1, typeof(Primitives), null, null, null);
      // Runs only after the interpreter reference exists.
      StaticInit();
    }
    int GetTelsalinHandle() { return _telsalinHandle; }
    void InstanceInit() { }
    static void StaticInit() { }
  }
}
