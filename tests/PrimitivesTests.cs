extern alias aplclasses1;
extern alias aplclasses5;
extern alias aplclasses6;
using System.Linq;
using Xunit;

namespace Telsalin.Tests
{
    public class PrimitivesTests
    {
        [Fact]
        public void Part004PrintsOneToTen()
        {
            Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), Programs.Run("part004.exe"));
        }

        [Fact]
        public void Part012PrintsZeroToNine()
        {
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i.ToString()), Programs.Run("part012.exe"));
        }

        [Fact]
        public void Part002PrintsOnlyTheRefusal()
        {
            Assert.Equal(new[] { "Index origin must be 0 or 1, not 2" }, Programs.Run("part002.exe"));
        }

        [Fact]
        public void Aplclasses6WorksAsALibrary()
        {
            using (var p = new aplclasses6::APLClasses.Primitives())
                Assert.Equal(Enumerable.Range(1, 10), p.IndexGen(10));
        }

        [Fact]
        public void EachAssemblyGetsTheClassOfItsOwnWorkspace()
        {
            using (var six = new aplclasses6::APLClasses.Primitives())
            using (var five = new aplclasses5::APLClasses.Primitives(0))
            using (var one = new aplclasses1::APLClasses.Primitives())
            {
                Assert.Equal(new[] { 1, 2, 3 }, six.IndexGen(3));
                Assert.Equal(new[] { 0, 1, 2 }, five.IndexGen(3));
                Assert.Equal(new[] { 1, 2, 3 }, one.IndexGen(3));
            }
        }

        [Fact]
        public void AplArraysFollowTheGeneralRules()
        {
            // A scalar index drops its axis; catenation extends a matrix; an enclosure stays
            // enclosed; an empty sum is 0; ⍬ is the empty numeric vector.
            object[] r = (object[])Probe.Call("Rules", typeof(object[]));
            Assert.Equal(new object[] { new[] { 3 }, new[] { 2, 4 }, 2, 0, new[] { 0 } }, r);
        }

        [Fact]
        public void AplErrorsReachTheCallerWithNumberAndMessage()
        {
            var refused = Assert.Throws<TelsalinErrorException>(() => new aplclasses5::APLClasses.Primitives(2));
            Assert.Equal(11, refused.en);
            Assert.Equal("Index origin must be 0 or 1, not 2", refused.Message);
            using (var p = new aplclasses1::APLClasses.Primitives())
            {
                var failed = Assert.Throws<TelsalinErrorException>(() => p.IndexGen(-1));
                Assert.Equal(11, failed.en);
                // The instance still works after an APL error.
                Assert.Equal(new[] { 1, 2 }, p.IndexGen(2));
            }
        }

        [Fact]
        public void NewChoosesTheConstructorTheArgumentFits()
        {
            var bySize = (System.Text.StringBuilder)Probe.Call("Builder", typeof(object), 64);
            Assert.Equal(64, bySize.Capacity);
            Assert.Equal("", bySize.ToString());
            var byText = (System.Text.StringBuilder)Probe.Call("Builder", typeof(object), "abc");
            Assert.Equal("abc", byText.ToString());
        }

        [Fact]
        public void DisposeReleasesTheInstanceOnce()
        {
            var p = new aplclasses5::APLClasses.Primitives(0);
            long before = ToTelsalin.DisposeCount;
            p.Dispose();
            p.Dispose();
            Assert.Equal(before + 1, ToTelsalin.DisposeCount);
            Assert.Throws<TelsalinDisposedException>(() => p.IndexGen(3));
        }
    }
}
