/*
 * Exposes a static assembly field; reading it forces this class's static initialization.
 */
namespace Telsalin
{
  public class TelsalinLocalBridgeLoader
  {
    internal static System.Reflection.Assembly BridgeAssembly;
    /// <summary>
    /// An explicit static constructor makes initialization run exactly at first field access.
    /// </summary>
    static TelsalinLocalBridgeLoader() { }
  }
}
