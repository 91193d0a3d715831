using System;
using System.Reflection;

/// <summary>
/// The APL class TelsalinBridgeExample of this program's workspace (part011.dws), in the
/// generated-class pattern: calls go to APL through ToTelsalin.
/// </summary>
public class TelsalinBridgeExample : IDisposable
{
    private static ToTelsalin staticBridge;
    private ToTelsalin instanceBridge;
    private int handle;
    private bool disposed;

    private int GetHandle()
    {
        return handle;
    }

    private void InstanceInit()
    {
    }

    private static void StaticInit()
    {
    }

    static TelsalinBridgeExample()
    {
        staticBridge = new ToTelsalin(Assembly.GetExecutingAssembly(), "part011", "TelsalinBridgeExample", 1, typeof(TelsalinBridgeExample), null, null, null);
        StaticInit();
    }

    public TelsalinBridgeExample()
    {
        instanceBridge = staticBridge;
        handle = instanceBridge.InstanceCreate(this, null);
        InstanceInit();
    }

    /// <summary>
    /// Its two arguments, as the two items of an array.
    /// </summary>
    public object[] ConvertToArray(int n, string s)
    {
        if (disposed)
            throw new TelsalinDisposedException("ConvertToArray");
        return (object[])instanceBridge.Call("ConvertToArray", null, GetHandle(), 2, new object[] { n, s }, typeof(object[]), false);
    }

    public void Dispose()
    {
        if (!disposed)
        {
            disposed = true;
            instanceBridge.InstanceRelease(handle);
        }
    }
}
