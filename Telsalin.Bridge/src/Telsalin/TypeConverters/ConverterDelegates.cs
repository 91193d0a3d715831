/*
 * Delegate shapes for converting objects to and from pockets; each returns a one-byte boolean, and
 * the from-pocket form hands back its result through ref obj.
 */
using System;
using System.Runtime.InteropServices;

namespace Telsalin.TypeConverters
{
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool delConvertFromPocket(TelsalinWorkspace ws, ref object obj, Type t, Localp lp);

    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool delConvertToPocket(TelsalinWorkspace ws, object obj, Type t, Localp lp);
}
