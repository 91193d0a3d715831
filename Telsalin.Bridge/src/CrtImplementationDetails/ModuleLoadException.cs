using System;

namespace CrtImplementationDetails
{
    /// <summary>
    /// The module could not be initialised.
    /// </summary>
    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A second exception was raised while handling a ModuleLoadException; both are kept.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public Exception NestedException { get; private set; }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }
}

/// <summary>
/// Start-up state of the module as the C++ runtime kept it. This assembly has no native part, so
/// no DllMain runs (the reason stays at its "none" value) and there is no per-process or native
/// state to initialise.
/// </summary>
internal partial class Module1
{
    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
    internal static int __scrt_current_native_startup_state = 0;
    internal static bool initializedPerProcess, initializedNative, uninitializationNeeded, nativeFlag;
    internal static int firstCounter, secondCounter, firstProgress, secondProgress, thirdProgress, fourthProgress;

    /// <summary>
    /// Whether the module has per-process managed globals to initialise.
    /// </summary>
    internal static bool HasPerProcess()
    {
        return false;
    }

    /// <summary>
    /// Whether the module has native globals to initialise.
    /// </summary>
    internal static bool HasNative()
    {
        return false;
    }
}
