/*
 * Tests the lifetime rules of TelsalinInterpreter through ToTelsalin hosts built on the Primitives
 * type. The rules cover instance counting and unloading once the count reaches zero, and the
 * single-thread restriction. They also cover the failures that follow an explicit unload or a set
 * Syserror. The extern alias lets the test name Primitives from the assembly referenced under
 * aplclasses2.
 */
extern alias aplclasses2;
using System;
using System.Threading;
using Xunit;
using Primitives = aplclasses2::APLClasses.Primitives;

namespace Telsalin.Tests
{
    public class InterpreterTests
    {
        static ToTelsalin Host(TelsalinInterpreter interpreter)
        {
            // Each host is tied to the interpreter passed in, so the test can check that
            // interpreter's instance count and state.
            return new ToTelsalin(typeof(Primitives).Assembly, "aplclasses2", "APLClasses.Primitives", 1, typeof(Primitives), null, null, interpreter);
        }

        [Fact]
        public void HostedInstancesAreCountedAndTheEmptyInterpreterUnloads()
        {
            var interpreter = new TelsalinInterpreter();
            ToTelsalin tt = Host(interpreter);
            int a = tt.InstanceCreate(new object(), null), b = tt.InstanceCreate(new object(), null);
            tt.Call("Make", null, a, 1, 0, null, false);
            // After Make on a, IndexGen 3 on a starts at 0, while b's IndexGen 2 gives 1 2, so the
            // two instances keep separate state.
            Assert.Equal(new[] { 0, 1, 2 }, (int[])tt.Call("IndexGen", null, a, 1, 3, typeof(int[]), false));
            Assert.Equal(2, interpreter.InstanceCount);
            tt.InstanceRelease(a);
            Assert.Equal(new[] { 1, 2 }, (int[])tt.Call("IndexGen", null, b, 1, 2, typeof(int[]), false));
            tt.InstanceRelease(b);
            Assert.Equal(0, interpreter.InstanceCount);
            // Releasing the last instance unloads the interpreter. The next call therefore throws,
            // and a later Unload returns false.
            Assert.Throws<TelsalinUnloadedException>(() => tt.Call("IndexGen", null, b, 1, 2, typeof(int[]), false));
            Assert.False(interpreter.Unload());
        }

        [Fact]
        public void SingleThreadedInterpreterRefusesOtherThreads()
        {
            var interpreter = new TelsalinInterpreter { SingleThreaded = true };
            ToTelsalin tt = Host(interpreter);
            tt.InstanceCreate(new object(), null);
            Exception refused = null;
            var other = new Thread(() => { try { tt.InstanceCreate(new object(), null); } catch (Exception e) { refused = e; } });
            other.Start();
            other.Join();
            // The message is compared exactly, as the other thread catches the exception and keeps
            // it for the main thread to check.
            Assert.Equal("The interpreter can only be accessed on the thread that created it", refused.Message);
            // The refused create did not add to the count.
            Assert.Equal(1, interpreter.InstanceCount);
            Assert.True(interpreter.Unload());
        }

        [Fact]
        public void UseAfterUnloadOrSyserrorFails()
        {
            // With UnloadWhenEmpty off, the interpreter stays loaded, so Unload is called
            // explicitly and returns true.
            var unloaded = new TelsalinInterpreter { UnloadWhenEmpty = false };
            ToTelsalin tt = Host(unloaded);
            int h = tt.InstanceCreate(new object(), null);
            Assert.True(unloaded.Unload());
            Assert.Throws<TelsalinUnloadedException>(() => tt.Call("IndexGen", null, h, 1, 2, typeof(int[]), false));

            var broken = new TelsalinInterpreter();
            ToTelsalin tb = Host(broken);
            int k = tb.InstanceCreate(new object(), null);
            broken.Syserror = 999;
            Assert.Throws<TelsalinHadSyserrorException>(() => tb.Call("IndexGen", null, k, 1, 2, typeof(int[]), false));
            Assert.Throws<TelsalinHadSyserrorException>(() => tb.InstanceCreate(new object(), null));
            // The refused count leaves the interpreter unlocked for other threads.
            Assert.Throws<TelsalinHadSyserrorException>(() => broken.InternalAddInstance());
            // If the refused add had left the interpreter locked, this remove would block and Join
            // would time out after 5000 ms. IsBackground keeps a stuck thread from holding the
            // process open.
            var other = new Thread(() => broken.InternalRemoveInstance()) { IsBackground = true };
            other.Start();
            Assert.True(other.Join(5000));
        }
    }
}
