using System;
using Telsalin.TypeConverters;
using Telsalin;

/// <summary>
/// Raised when the interpreter cannot be loaded through the coupling.
/// </summary>
public class TelsalinLoadException : Exception
{
    /// <summary>
    /// Reads a null-terminated native character string; msg must point to valid memory.
    /// </summary>
    public unsafe TelsalinLoadException(char* msg)
        : this(new string(msg))
    {
    }

    public TelsalinLoadException(string msg)
        : base(msg)
    {
    }
}

/// <summary>
/// An exception thrown when the interpreter reports an error (signals a Telsalin error) through the coupling.
/// </summary>
public class TelsalinErrorException : Exception
{
    public int en;

    /// <summary>
    /// Create a new TelsalinErrorException.
    /// </summary>
    /// <param name='msg'>
    /// The message to show in the exception.
    /// </param>
    public TelsalinErrorException(string msg) : base(msg)
    {
        // Zero until the interpreter's error number is assigned after construction.
        this.en = 0;
    }
}

/// <summary>
/// An exception thrown when the coupling catches a system error from the interpreter.
/// </summary>
[Serializable]
public class TelsalinSyserrorException : Exception
{
    /// <summary>
    /// Creates an unspecified TelsalinSyserrorException.
    /// </summary>
    public TelsalinSyserrorException()
    {
    }

    /// <summary>
    /// Creates a new TelsalinSyserrorException.
    /// </summary>
    /// <param name='code'>
    /// The syserror code.
    /// </param>
    public TelsalinSyserrorException(int code)
        : base(String.Format("A syserror {0} occured", code))
    {
    }
}

/// <summary>
/// An exception thrown when a previous call to the interpreter killed the interpreter with a syserror or a system error.
/// </summary>
[Serializable]
public class TelsalinHadSyserrorException : Exception
{
    /// <summary>
    /// Create a new TelsalinHadSyserrorException.
    /// </summary>
    public TelsalinHadSyserrorException() : base("Interpreter not accessible after a syserror")
    {
    }
}

/// <summary>
/// An exception thrown when the interpreter cannot be accessed because it has been unloaded.
/// </summary>
[Serializable]
public class TelsalinUnloadedException : Exception
{
    /// <summary>
    /// Create a new TelsalinUnloadedException.
    /// </summary>
    public TelsalinUnloadedException() : base("The interpreter has been unloaded")
    {
    }
}
