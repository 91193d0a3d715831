using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Telsalin.TypeConverters;
using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// A temperature that crosses to APL as its number of degrees, by a registered converter.
    /// </summary>
    public class Celsius
    {
        public readonly double Degrees;
        public Celsius(double degrees) { Degrees = degrees; }

        static Celsius()
        {
            Converters.SetToPocketConverter(typeof(Celsius), (ws, obj, t, lp) => { lp.Value = ((Celsius)obj).Degrees; return true; });
            Converters.SetFromPocketConverter(typeof(Celsius), (TelsalinWorkspace ws, ref object obj, Type t, Localp lp) => { obj = new Celsius(Convert.ToDouble(lp.Value)); return true; });
        }
    }

    /// <summary>
    /// APL data bound for .NET (J16) through ⎕BIND and the bridge's handlers.
    /// </summary>
    public class DataBindingTests
    {
        static object Prop(object o, string name) { return o.GetType().GetProperty(name).GetValue(o); }

        [Fact]
        public void RowsNotifyInsertRemoveAndSet()
        {
            IList rows = (IList)Probe.Call("Rows", typeof(object));
            List<string> cities = new List<string>();
            foreach (object row in rows) cities.Add((string)Prop(row, "City"));
            Assert.Equal(new[] { "Oslo", "Rome", "Cairo" }, cities);

            // A cell set from .NET is what APL sees; the row tells its listeners.
            object rome = rows[1];
            List<string> changed = new List<string>();
            ((INotifyPropertyChanged)rome).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            rome.GetType().GetProperty("Degrees").SetValue(rome, 16.0);
            Assert.Equal(16, Probe.Call("Cell", typeof(int), new[] { 2, 2 }));
            Assert.Equal(new[] { "Degrees" }, changed);

            // A row APL inserts reaches .NET as a collection change.
            List<NotifyCollectionChangedAction> events = new List<NotifyCollectionChangedAction>();
            ((INotifyCollectionChanged)rows).CollectionChanged += (s, e) => events.Add(e.Action);
            Probe.Call("AddCity", null, new object[] { "Paris", 11 });
            Assert.Equal("Reset", string.Join(",", events));
            Assert.Equal(4, rows.Count);
            Assert.Equal("Paris", Prop(rows[3], "City"));

            // A row .NET removes is gone from APL.
            rows.RemoveAt(0);
            Assert.Equal("Reset,Remove", string.Join(",", events));
            Assert.Equal("Rome", Probe.Call("Cell", typeof(string), new[] { 1, 1 }));

            // A row .NET adds is appended in APL.
            object lima = Activator.CreateInstance(rome.GetType());
            lima.GetType().GetProperty("City").SetValue(lima, "Lima");
            lima.GetType().GetProperty("Degrees").SetValue(lima, 19.0);
            rows.Add(lima);
            Assert.Equal("Reset,Remove,Add", string.Join(",", events));
            Assert.Equal("Lima", Probe.Call("Cell", typeof(string), new[] { 4, 1 }));

            // The generic list too removes a row not read since APL's last change.
            Probe.Call("AddCity", null, new object[] { "Bergen", 9 });
            rows.GetType().GetMethod("GenericRemoveAt").Invoke(rows, new object[] { 0 });
            Assert.Equal("Cairo", Probe.Call("Cell", typeof(string), new[] { 1, 1 }));
        }

        [Fact]
        public void ListTakesANullAsNull()
        {
            IList towns = (IList)Probe.Call("TownList", typeof(object));
            towns.Insert(1, null);
            Assert.Equal(new object[] { "Oslo", null, "Rome" }, (object[])Probe.Call("TownsNow", typeof(object[])));
        }

        [Fact]
        public void NamespacePropertiesGetAndSet()
        {
            object info = Probe.Call("Info", typeof(object));
            Assert.Equal("Cities", Prop(info, "Title"));
            info.GetType().GetProperty("Count").SetValue(info, 7.0);
            Assert.Equal(7, Probe.Call("CountNow", typeof(int)));
            List<string> changed = new List<string>();
            ((INotifyPropertyChanged)info).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Probe.Call("Retitle", null, "Towns");
            Assert.Equal(new[] { "Title" }, changed);
            Assert.Equal("Towns", Prop(info, "Title"));
        }

        [Fact]
        public void NamespacePropertiesArriveInTheirReportedTypes()
        {
            // Count holds a whole number, reported as Double: it reads as a double, before and
            // after APL halves it; Title reads as a string.
            object info = Probe.Call("Info", typeof(object));
            Assert.IsType<string>(Prop(info, "Title"));
            double count = (double)Prop(info, "Count");
            Assert.Equal(count, Probe.Call("CountNow", typeof(double)));
            Probe.Call("Halve", null);
            Assert.Equal(count / 2, (double)Prop(info, "Count"));
        }

        [Fact]
        public unsafe void MarkupRequestsAnswerFromTheNamedWorkspace()
        {
            // The markup extensions' requests 12 and 13, on the block LoadDataLibrary gives for a
            // workspace file (its own copy, besides the one the probe loaded).
            Assert.Equal("Stock", Probe.Call("ShelfTitle", typeof(string)));
            Type module = typeof(ToTelsalin).Assembly.GetType("Module1");
            const BindingFlags internals = BindingFlags.NonPublic | BindingFlags.Static;
            IntPtr block = (IntPtr)Pointer.Unbox(module.GetMethod("LoadDataLibrary", internals).Invoke(null, new object[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telsalin.Tests.dws"), "Title" }));
            MethodInfo bind = module.GetMethods(internals).First(m => m.Name == "SyncDoDataBind" && m.GetParameters()[4].ParameterType == typeof(string));
            Func<int, string, Type, object> request = (op, name, t) =>
            {
                object[] args = { block, op, 0, 0, name, 0, 0, t, null };
                bind.Invoke(null, args);
                return args[8];
            };

            // A text variable: a namespace with that one property, read and written.
            object title = request(12, "Title", null);
            Assert.Equal("Stock", Prop(title, "Title"));
            title.GetType().GetProperty("Title").SetValue(title, "Books");
            // A function: a delegate that runs it, and sees the value written.
            Func<double, string> label = (Func<double, string>)request(13, "Label", typeof(Func<double, string>));
            Assert.Equal("Books 3", label(3));
            // A matrix: its rows.
            Assert.Equal(2, ((IList)request(12, "Grid", null)).Count);
            Assert.Equal("Stock", Probe.Call("ShelfTitle", typeof(string)));
        }

        [Fact]
        public void ConverterIsUsedBothWays()
        {
            Celsius warmer = (Celsius)Probe.Call("Warmer", typeof(Celsius), new Celsius(20.5));
            Assert.Equal(21.5, warmer.Degrees);
        }
    }
}
