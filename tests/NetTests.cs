/*
 * Calls APL functions through Probe that in turn use .NET members. The tests check overload choice
 * by argument type, coercion of APL values to parameter types, by-ref results, field writes, and
 * event callbacks into APL. They also check that a .NET exception reaches the caller as an APL
 * error.
 */
using System;
using Xunit;

namespace Telsalin.Tests
{
    /// <summary>
    /// APL code using .NET through the bridge's callback table (J7).
    /// </summary>
    public class NetTests
    {
        [Fact]
        public void OverloadIsChosenByTheArgument()
        {
            Assert.Equal("Int32", Probe.Call("Pick", typeof(string), 3));
            Assert.Equal("Double", Probe.Call("Pick", typeof(string), 3.5));
            Assert.Equal("String", Probe.Call("Pick", typeof(string), "abc"));
            // A StringBuilder matches none of the specific overloads, so the object one runs.
            Assert.Equal("Object", Probe.Call("Pick", typeof(string), new System.Text.StringBuilder()));
        }

        [Fact]
        public void AplValuesAreCoercedToTheParameterTypes()
        {
            Assert.Equal("Int16Singlectext1,2,3", Probe.Call("Coerce", typeof(string)));
        }

        [Fact]
        public void ByRefArgumentGetsTheNewValue()
        {
            // The second item is the value APL got back through the by-ref parameter.
            Assert.Equal(new object[] { 3, 2 }, (object[])Probe.Call("DivRem", typeof(object[]), 11));
        }

        [Fact]
        public void FieldsAreSetAndRead()
        {
            var n = new NetSide();
            Assert.Equal("noted", Probe.Call("Note", typeof(string), n));
            Assert.Equal("noted", n.Note);
        }

        [Fact]
        public void EventRunsTheAplCallback()
        {
            var n = new NetSide();
            Probe.Call("Bind", null, n);
            n.Click();
            object[] got = (object[])Probe.Call("Seen", typeof(object[]));
            Assert.Equal(2, got.Length);
            // The second item holds the sender and args exactly as Click passed them.
            Assert.Equal(new object[] { n, EventArgs.Empty }, (object[])got[1]);
        }

        [Fact]
        public void NetExceptionReachesTheCallerAsAnAplError()
        {
            Assert.Equal(42, Probe.Call("Parse", typeof(int), "42"));
            var e = Assert.Throws<TelsalinErrorException>(() => Probe.Call("Parse", typeof(int), "forty"));
            Assert.Equal(90, e.en);
            // The expected message comes from the runtime itself, so the test does not depend on
            // its wording or language.
            Assert.Equal(GetFormatMessage(), e.Message);
        }

        static string GetFormatMessage()
        {
            try { int.Parse("forty"); } catch (FormatException f) { return f.Message; }
            return null;
        }
    }
}
