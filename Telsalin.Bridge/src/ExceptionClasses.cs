/*
 * Declares three exception types: one wraps an inner cause, one carries a plain message, and the
 * disposed one builds its message from the name of the refused call.
 */
using System;

public class TelsalinInitFieldException : System.Exception
{
    public TelsalinInitFieldException(string msg, Exception e) : base(msg, e) { }
}

public class TelsalinCreateInstanceException : System.Exception
{
    public TelsalinCreateInstanceException(string msg) : base(msg) { }
}

public class TelsalinDisposedException : System.Exception
{
    public TelsalinDisposedException(string fn) :
        base("Can't call \"" + fn + "\". Object has been disposed") { }
}
