using System;

namespace Telsalin.Tests
{
    /// <summary>
    /// .NET members the tests' APL code calls: overloads that say which one ran, an event, a field.
    /// </summary>
    public class NetSide
    {
        public static string Pick(int x) { return "Int32"; }
        public static string Pick(double x) { return "Double"; }
        public static string Pick(string x) { return "String"; }
        public static string Pick(object x) { return "Object"; }

        public static string Coerce(short a, char c, float b, string d, int[] e)
        {
            return a.GetType().Name + b.GetType().Name + c + d + string.Join(",", e);
        }

        public string Note;
        public event EventHandler Clicked;
        public void Click() { Clicked(this, EventArgs.Empty); }
    }
}
