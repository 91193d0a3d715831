using System;

namespace Telsalin
{
    /// <summary>
    /// The engine as a type converter sees it: the interface block of the calling workspace.
    /// </summary>
    public unsafe partial class TelsalinWorkspace
    {
        internal sTelsalinInterfaces* sdyalog;

        public TelsalinWorkspace(sTelsalinInterfaces* sdyalog)
        {
            this.sdyalog = sdyalog;
        }
    }

    /// <summary>
    /// A local slot holding one reference to a pocket. Cutp drops the reference.
    /// </summary>
    public unsafe class Localp
    {
        readonly TelsalinWorkspace ws;
        public IntPtr p;

        public Localp(TelsalinWorkspace ws)
        {
            this.ws = ws;
        }

        /// <summary>
        /// Takes a reference to the pocket.
        /// </summary>
        public Localp(TelsalinWorkspace ws, IntPtr pocket)
        {
            this.ws = ws;
            this.p = pocket;
            if (IntPtr.Zero != pocket)
                Module1.PockAddRef(ws.sdyalog, (Pocket*)pocket);
        }

        /// <summary>
        /// The pocket as a .NET value, or a .NET value as a new pocket (the standard conversions):
        /// what a type converter reads and writes.
        /// </summary>
        public object Value
        {
            get { return Module1.PockToObject(ws.sdyalog, (Pocket*)p); }
            set
            {
                Cutp();
                p = (IntPtr)Module1.ObjectToPockCore(ws.sdyalog, value, 0, 0);
            }
        }

        public void Cutp()
        {
            if (IntPtr.Zero != p)
                Module1.PockRelease(ws.sdyalog, (Pocket*)p);
            p = IntPtr.Zero;
        }
    }
}
