/*
 * Loads a companion data assembly at most once and caches the result. The assembly name is fixed,
 * and the version is copied from the executing assembly. A failed first attempt leaves the cache
 * null, and later calls return null without retrying.
 */
using System;
using System.Reflection;

namespace Telsalin.Data
{
    public class TelsalinDataAssemblyLoader
    {

        internal static Assembly Load()
        {
            AssemblyName a;
            AssemblyName an = null;
            a = null;

            if (tried == 0)
            {
                tried = 1;
                try
                {
                    // Mimic accompanying Data Assembly
                    an = Assembly.GetExecutingAssembly().GetName();
                    a = new AssemblyName();
                    a.Name = "dyalogdata4.5";
                    a.Version = an.Version;
                    // Any load exception is swallowed below, so ass stays null and callers must
                    // handle a null result.
                    ass = Assembly.Load(a);
                }
                catch (Exception)
                {
                }
            }
            return ass;
        }
        static int tried = 0;
        static Assembly ass = null;
    }
}
