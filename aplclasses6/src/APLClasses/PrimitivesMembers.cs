/*
 * Each Primitives object copies the static bridge reference and registers one APL instance under
 * _telsalinHandle. IndexGen is forwarded by that handle, and Dispose releases the instance once.
 */
using Telsalin;
namespace APLClasses
{
  public partial class Primitives
  {
    private static ToTelsalin staticTelsalinInstanceReference;
    private ToTelsalin telsalinInstanceReference;
    private int _telsalinHandle;
    private bool _disposed;

    public Primitives()
    {
      telsalinInstanceReference = staticTelsalinInstanceReference;
      _telsalinHandle = telsalinInstanceReference.InstanceCreate(this, null);
      InstanceInit();
    }

    public int[] IndexGen(int n)
    {
      // After Dispose the handle has been released, so IndexGen throws here instead of calling the
      // engine with it.
      if (_disposed)
        throw new TelsalinDisposedException("IndexGen");
      return (int[])telsalinInstanceReference.Call("IndexGen", null, GetTelsalinHandle(), 1, n, typeof(int[]), false);
    }

    /// <summary>
    /// Releases the APL instance; a second call does nothing.
    /// </summary>
    public void Dispose()
    {
      if (!_disposed)
      {
        _disposed = true;
        telsalinInstanceReference.InstanceRelease(_telsalinHandle);
      }
    }
  }
}
