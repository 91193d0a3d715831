/*
 * Keeps two process-wide tables of user converters keyed by Type, one for each direction between
 * managed objects and Pocket values, and runs the matching converter on request. InitDictionaries
 * creates the tables lazily, and each public method calls it first. Each run wraps the engine
 * pointer in a TelsalinWorkspace and a Localp and calls the converter. Cutp is called afterwards,
 * and any exception the converter raised is rethrown wrapped in ConversionException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telsalin.TypeConverters
{
    public class Converters
    {
        static Dictionary<Type, delConvertToPocket> dictConvertToPocket = null;
        static Dictionary<Type, delConvertFromPocket> dictConvertFromPocket = null;

        static void InitDictionaries()
        {
            if (null == dictConvertToPocket)
                dictConvertToPocket = new Dictionary<Type, delConvertToPocket>();
            if (null == dictConvertFromPocket)
                dictConvertFromPocket = new Dictionary<Type, delConvertFromPocket>();
        }

        public static void SetToPocketConverter(Type t, delConvertToPocket fn)
        {
            InitDictionaries();
            // A null function removes the entry, with no error if none exists. Adding a second
            // converter for the same type throws ArgumentException, so clear the entry with null
            // before replacing it.
            if (null == fn)
                dictConvertToPocket.Remove(t);
            else
                dictConvertToPocket.Add(t, fn);
        }

        public static void SetFromPocketConverter(Type t, delConvertFromPocket fn)
        {
            InitDictionaries();
            if (null == fn)
                dictConvertFromPocket.Remove(t);
            else
                dictConvertFromPocket.Add(t, fn);
        }

        /// <summary>
        /// Convert a managed type to Pocket
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool RunCustomConvertToPocket(sTelsalinInterfaces* sdyalog, Type t, object obj, Pocket** p)
        {
            Localp lp = null;
            Exception ex = null;
            delConvertToPocket fn = null;
            bool cts = false;

            InitDictionaries();
            // With no converter registered for t, false is returned and *p is left untouched.
            if (dictConvertToPocket.TryGetValue(t, out fn))
            {
                TelsalinWorkspace dyw = new TelsalinWorkspace(sdyalog);
                lp = new Localp(dyw);
                try
                {
                    cts = fn(dyw, obj, t, lp);
                    *p = (Pocket*)lp.p;
                    // lp.p is cleared once it is copied out, so Cutp below runs with zero there
                    // after a successful call; if fn threw, *p is not written.
                    lp.p = IntPtr.Zero;
                }
                catch (System.Exception e)
                {
                    ex = e;
                }
                
                // Cutp runs whether or not the converter threw, and the exception is wrapped only
                // after it.
                lp.Cutp();
                if (null != ex)
                    throw new ConversionException(ex);
            }

            return cts;
        }

        /// <summary>
        /// Convert a Pocket to a managed type
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool RunCustomConvertFromPocket(sTelsalinInterfaces* sdyalog, Type t, ref object obj, Pocket* p)
        {
            Exception ex = null;
            Localp lp = null;
            delConvertFromPocket fn = null;
            bool cfp = false;

            InitDictionaries();
            if (dictConvertFromPocket.TryGetValue(t, out fn))
            {
                TelsalinWorkspace dyw = new TelsalinWorkspace(sdyalog);
                // Here the Localp wraps the caller's p instead of starting empty, and obj changes
                // only if the converter assigns it through ref.
                lp = new Localp(dyw, (IntPtr)p);
                try
                {
                    cfp = fn(dyw, ref obj, t, lp);
                }
				catch (Exception e)
                {
                    ex = e;
                }
                
                lp.Cutp();
                if (null != ex)
                    throw new ConversionException(ex);
            }

            return cfp;
        }
    }

}
