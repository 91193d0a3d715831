/*
 * Exercises the APL classes and their engine in three ways: running built programs from out/ and
 * comparing the lines they print, constructing the same-named APLClasses.Primitives type from
 * three assemblies kept apart by extern aliases, and calling functions of the Probe class through
 * Probe.Call. APL faults are expected to arrive as TelsalinErrorException carrying an error number
 * in en. Probe's link and instance are static, so every Probe-based test shares one engine
 * instance and one APL object.
 */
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
            // Run trims trailing newlines and splits stdout on '\n', so the output must be exactly
            // the ten lines "1" through "10", compared element by element.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), Programs.Run("part004.exe"));
        }

        [Fact]
        public void Part012PrintsZeroToNine()
        {
            // Same check as part004, but counting from 0: "0" through "9".
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i.ToString()), Programs.Run("part012.exe"));
        }

        [Fact]
        public void Part002PrintsOnlyTheRefusal()
        {
            // Run also asserts exit code 0, so the refusal must be printed while the program still
            // exits normally.
            Assert.Equal(new[] { "Index origin must be 0 or 1, not 2" }, Programs.Run("part002.exe"));
        }

        [Fact]
        public void Aplclasses6WorksAsALibrary()
        {
            // This constructor takes no argument, and the assembly is used directly as a
            // referenced library rather than through a built program.
            using (var p = new aplclasses6::APLClasses.Primitives())
                Assert.Equal(Enumerable.Range(1, 10), p.IndexGen(10));
        }

        [Fact]
        public void EachAssemblyGetsTheClassOfItsOwnWorkspace()
        {
            // The three aliases bind the same full type name to different assemblies, so each
            // instance must use its own workspace's class.
            using (var six = new aplclasses6::APLClasses.Primitives())
            using (var five = new aplclasses5::APLClasses.Primitives(0))
            using (var one = new aplclasses1::APLClasses.Primitives())
            {
                Assert.Equal(new[] { 1, 2, 3 }, six.IndexGen(3));
                // The constructor argument 0 makes the result start at 0 (0 1 2), while both other
                // classes start at 1. Passing 2 instead is refused in
                // AplErrorsReachTheCallerWithNumberAndMessage.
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
            // xUnit compares the nested arrays by content, so each item must have both the right
            // value and the right CLR type, such as int[] rather than a boxed int.
            Assert.Equal(new object[] { new[] { 3 }, new[] { 2, 4 }, 2, 0, new[] { 0 } }, r);
        }

        [Fact]
        public void OneItemArraysExtendAndNumbersCompareWithinTolerance()
        {
            object[] r = (object[])Probe.Call("Extension", typeof(object[]));
            Assert.Equal(new object[] { new[] { 2, 3, 4 }, new[] { 1, 0, 0 }, 1, 2, 1, 1 }, r);
        }

        [Fact]
        public void ReductionAndReverseWorkAlongTheLastAxis()
        {
            object[] r = (object[])Probe.Call("Reductions", typeof(object[]));
            // The expected values are per row: each row of the matrix reduces to one number, so
            // two rows give a two-item vector.
            Assert.Equal(new[] { 6, 15 }, r[0]);
            Assert.Equal(new[,] { { 3, 2, 1 }, { 6, 5, 4 } }, r[1]);
            // The reduction of two vectors is one enclosed vector.
            Assert.Equal(new int[0], r[2]);
            Assert.Equal(new[] { 4, 6 }, r[3]);
        }

        [Fact]
        public void EmptyVectorsKeepTheirPlaceInStrandsAndTheirPrototype()
        {
            Assert.Equal(new object[] { new[] { 3 }, 0, 1 }, (object[])Probe.Call("Strands", typeof(object[])));
        }

        [Fact]
        public void NiladicFunctionWithoutResultRunsAsAStatement()
        {
            Assert.Equal(2, Probe.Call("Ticks", typeof(int)));
        }

        [Fact]
        public void LengthAndIndexFaultsAreAplErrors()
        {
            foreach (int n in new[] { 1, 2, 4 })
                Assert.Equal(5, Assert.Throws<TelsalinErrorException>(() => Probe.Call("Fault", typeof(object), n)).en);
            Assert.Equal(3, Assert.Throws<TelsalinErrorException>(() => Probe.Call("Fault", typeof(object), 3)).en);
        }

        [Fact]
        public void NetObjectsUnderPrimitivesGoThroughTheBridge()
        {
            var sb = new System.Text.StringBuilder("abc");
            // The same StringBuilder reference is passed twice, followed by a decimal. With three
            // arguments Probe.Call sends them as one nested vector. The expected TimeSpan is 3 h
            // 30 min, and the decimal comes back as the text "1.5".
            object[] r = (object[])Probe.Call("Objects", typeof(object[]), sb, sb, 1.5m);
            Assert.Equal(new object[] { 1, 1, 1, 1, new System.TimeSpan(3, 30, 0), "abc", "1.5" }, r);
        }

        [Fact]
        public void AplErrorsReachTheCallerWithNumberAndMessage()
        {
            // The refusal is thrown from the constructor itself, with the APL error number 11 and
            // the message passed through unchanged.
            var refused = Assert.Throws<TelsalinErrorException>(() => new aplclasses5::APLClasses.Primitives(2));
            Assert.Equal(11, refused.en);
            Assert.Equal("Index origin must be 0 or 1, not 2", refused.Message);
            using (var p = new aplclasses1::APLClasses.Primitives())
            {
                // IndexGen(-1) also raises error 11. The next call on the same instance must still
                // succeed.
                var failed = Assert.Throws<TelsalinErrorException>(() => p.IndexGen(-1));
                Assert.Equal(11, failed.en);
                // The instance still works after an APL error.
                Assert.Equal(new[] { 1, 2 }, p.IndexGen(2));
            }
        }

        [Fact]
        public void AClassMissingFromItsWorkspaceLeavesTheSharedEngineRunning()
        {
            Assert.Equal(5, Probe.Call("Echo", typeof(int), 5));
            // These arguments match Probe's own link except for the class name, so only the
            // missing class causes the load failure. The Echo calls before and after it run on
            // Probe's existing link.
            Assert.Throws<TelsalinLoadException>(() => new ToTelsalin(typeof(Probe).Assembly, "Telsalin.Tests", "Missing", 1, typeof(Probe), null, null, null));
            Assert.Equal(6, Probe.Call("Echo", typeof(int), 6));
        }

        [Fact]
        public void NewChoosesTheConstructorTheArgumentFits()
        {
            // An int argument has to select the capacity constructor (empty text, Capacity exactly
            // 64), and a string has to select the text constructor.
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
            // DisposeCount is a static counter, so the test checks the difference across two
            // Dispose calls rather than an absolute value. The second call must not count again,
            // and later calls must throw TelsalinDisposedException.
            long before = ToTelsalin.DisposeCount;
            p.Dispose();
            p.Dispose();
            Assert.Equal(before + 1, ToTelsalin.DisposeCount);
            Assert.Throws<TelsalinDisposedException>(() => p.IndexGen(3));
        }
    }
}
