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
            Assert.Equal("axy", b.ToString());
        }
    }
}
