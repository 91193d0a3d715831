/*
 * Hosts a Windows Forms control inside a container that keeps it at the origin and sized to match.
 * Also keeps one metadata cache per assembly, created on the first request and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class TelsalinControlContainer : System.Windows.Forms.ContainerControl
{
    //Some controls were being rendered with incorrect position - this seemed to be
    //the work around
    private System.Windows.Forms.Control Inner;

    /// <summary>
    /// Runs on every Resize of the container and copies its size onto the hosted control.
    /// </summary>
    private void resize_inner(System.Object sender, System.EventArgs e)
    {
        Inner.Width = this.Width;
        Inner.Height = this.Height;
    }
    //Assume that inner has been temporarily removed from any parent
    public TelsalinControlContainer(System.Windows.Forms.Control inner)
    {
        // ok stays false if any step throws, so the finally block disposes the half-built
        // container before the exception propagates.
        bool ok = false;
        try
        {
            Inner = inner;
            Resize += new System.EventHandler(resize_inner);
            Inner.Left = 0;
            Inner.Top = 0;
            Controls.Add(inner);
            ok = true;
        }
        finally { if (!ok) Dispose(true); }
    }
}

public class Globals
{
    static Dictionary<Assembly, AssemblyMetaDataCache> createdCaches = null;

    public static AssemblyMetaDataCache CCCheck(Assembly ass)
    {
        AssemblyMetaDataCache result = null;

        if (createdCaches == null)
        {
            createdCaches = new Dictionary<Assembly, AssemblyMetaDataCache>();
        }

        // On a miss, the cache is built once and stored, so later calls with the same assembly
        // return that same instance.
        if (!createdCaches.TryGetValue(ass, out result))
        {
            result = new AssemblyMetaDataCache(ass);
            createdCaches.Add(ass, result);
        }

        return result;
    }

}
