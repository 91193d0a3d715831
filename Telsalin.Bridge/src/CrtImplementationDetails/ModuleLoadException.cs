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
    internal static bool azw, bac, azu, baa;
    internal static int azy, azp, bab, azr, bad, azt;

    /// <summary>
    /// Whether the module has per-process managed globals to initialise.
    /// </summary>
    internal static bool blu()
    {
        return false;
    }

    /// <summary>
    /// Whether the module has native globals to initialise.
    /// </summary>
    internal static bool blv()
    {
        return false;
    }
}
