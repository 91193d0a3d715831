using System;
using System.Reflection;

/// <summary>
/// The APL class TelsalinBridgeExample of this program's workspace (part011.dws), in the
/// generated-class pattern: calls go to APL through ToTelsalin.
/// </summary>
public class TelsalinBridgeExample : IDisposable
{
    private static ToTelsalin b;
    private ToTelsalin c;
    private int d;
    private bool e;

    private int GetHandle()
    {
        return d;
    }

    private void InstanceInit()
    {
    }

    private static void StaticInit()
    {
    }

    static TelsalinBridgeExample()
    {
        b = new ToTelsalin(Assembly.GetExecutingAssembly(), "part011", "TelsalinBridgeExample", 1, typeof(TelsalinBridgeExample), null, null, null);
        StaticInit();
    }

    public TelsalinBridgeExample()
    {
        c = b;
        d = c.InstanceCreate(this, null);
        InstanceInit();
    }

    /// <summary>
    /// Its two arguments, as the two items of an array.
    /// </summary>
    public object[] ConvertToArray(int n, string s)
    {
        if (e)
            throw new TelsalinDisposedException("ConvertToArray");
        return (object[])c.Call("ConvertToArray", null, GetHandle(), 2, new object[] { n, s }, typeof(object[]), false);
    }

    public void Dispose()
    {
        if (!e)
        {
            e = true;
            c.InstanceRelease(d);
        }
    }
}
