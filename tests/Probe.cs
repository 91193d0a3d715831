using System;

namespace Telsalin.Tests
{
    /// <summary>
    /// The APL class Probe of the tests' workspace (Telsalin.Tests.dws beside the test assembly),
    /// reached through ToTelsalin as a generated class would.
    /// </summary>
    static class Probe
    {
        static readonly ToTelsalin link = new ToTelsalin(typeof(Probe).Assembly, "Telsalin.Tests", "Probe", 1, typeof(Probe), null, null, null);
        static readonly int instance = link.InstanceCreate(new object(), null);

        /// <summary>
        /// Calls an APL function of the probe with no argument, one, or several (a nested vector).
        /// </summary>
        public static object Call(string fn, Type result, params object[] args)
        {
            object arg = 0 == args.Length ? null : 1 == args.Length ? args[0] : args;
            return link.Call(fn, null, instance, args.Length, arg, result, false);
        }
    }
}
