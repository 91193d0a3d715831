/*
 * Checks how values cross between .NET and APL through Probe. Nested APL arrays return as object
 * arrays, and .NET arguments arrive as one nested vector that can be echoed back. .NET objects
 * passed in can be read and changed by APL, and constructor failures surface as
 * TelsalinErrorException. The last test reads a private static set of live handles on the bridge's
 * Module1 type, to show that handles for objects passed to APL are released after each call.
 */
using Xunit;

namespace Telsalin.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void Part011PrintsTheTwoItems()
        {
            Assert.Equal(new[] { "10", "Hello world" }, Programs.Run("part011.exe"));
        }

        [Fact]
        public void MixedNestedArrayBecomesObjectArray()
        {
            object[] r = (object[])Probe.Call("Mixed", typeof(object[]));
            // Each item keeps its own .NET type: an int, a string, an int array, a char and a
            // double.
            Assert.Equal(new object[] { 10, "Hello world", new[] { 2, 3 }, 'c', 2.5 }, r);
        }

        [Fact]
        public void ArgumentsGoAsANestedVectorAndComeBack()
        {
            object[] r = (object[])Probe.Call("Echo", typeof(object[]), 1.5, "x", new[] { 7, 8 });
            Assert.Equal(new object[] { 1.5, "x", new[] { 7, 8 } }, r);
        }
    
        [Fact]
        public void AplUsesMethodsPropertiesAndStaticsOfNetObjects()
        {
            var b = new System.Text.StringBuilder("a");
            object[] r = (object[])Probe.Call("Grow", typeof(object[]), b);
            Assert.Equal(new object[] { 3, 100, 9, "axy" }, r);
            // The same StringBuilder instance is handed to APL, so its appends show up in b
            // itself.
            Assert.Equal("axy", b.ToString());
        }

        [Fact]
        public void ValuesReachNetAsTheyAre()
        {
            // An empty character vector stays characters; an APL object arrives as an object.
            Assert.Equal(new object[] { "ab", "System.Object" }, (object[])Probe.Call("Passed", typeof(object[])));
            // A constructor's exception reaches APL with its own message.
            var thrown = Assert.Throws<TelsalinErrorException>(() => Probe.Call("Builder", typeof(object), -1));
            Assert.Contains("capacity", thrown.Message);
            // Arguments no constructor takes are refused, not taken as a null object.
            var refused = Assert.Throws<TelsalinErrorException>(() => Probe.Call("Builder", typeof(object), new object()));
            Assert.Contains("no constructor", refused.Message);
        }

        [Fact]
        public void HandlesOfNetObjectsPassedToAplAreFreed()
        {
            var live = (System.Collections.Generic.HashSet<long>)typeof(ToTelsalin).Assembly.GetType("Module1")
                .GetField("liveHandles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // A warm-up call comes first, so any handle created once and then kept does not count
            // against the loop.
            Probe.Call("Grow", typeof(object[]), new System.Text.StringBuilder());
            int before = live.Count;
            for (int i = 0; i < 20; i++)
                Probe.Call("Grow", typeof(object[]), new System.Text.StringBuilder());
            // Twenty more calls each pass a new object; an unchanged count means each call freed
            // the handle it added.
            Assert.Equal(before, live.Count);
        }
    }
}
