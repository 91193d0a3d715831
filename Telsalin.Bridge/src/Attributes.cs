/*
 * Declares custom attributes that each keep their single constructor argument in a public field.
 * It also declares DependencyPropDescriptor, which gathers the name, property type and
 * Reflection.Emit builders for one dependency property.
 */
using System;
using System.Reflection.Emit;

public class BinaryAttribute : Attribute
{
    public byte[] _ws;

    public BinaryAttribute(byte[] ws)
    {
        _ws = ws;
    }
}

class DependencyPropDescriptor
{
    public string name;
    /// <summary>
    /// The three method builders start as null, and nothing in this class sets them.
    /// </summary>
    public MethodBuilder mchanged = null,
     mcoercer = null,
     mvalidator = null;

    public MethodBuilder minitter = null;
    public FieldBuilder fieldBuilder;
    public PropertyBuilder propertyBuilder;
    public Type propType;

    public DependencyPropDescriptor(string _name, Type t)
    {
        this.name = _name;
        propType = t;
    }
} // end class DependencyPropDescriptor;

public class InitialFieldValue : Attribute
{
    public byte[] _bytes;
    public InitialFieldValue(byte[] bytes)
    {
        _bytes = bytes;
    }
}

public class TelsalinSourceFileAttribute : Attribute
{
    public string file;
    public TelsalinSourceFileAttribute(string _file)
    {
        file = _file;
    }
}

public class TelsalinDebugAttribute : Attribute
{
    public int debug;
    public TelsalinDebugAttribute(int _debug) 
    {
        debug = _debug;
    }
}

public class TelsalinIsolationAttribute : Attribute
{
    public tagISOLATION isolation;
    public TelsalinIsolationAttribute(int _isolation)
    {
        // The int is cast to tagISOLATION without a check, so a number with no named member is
        // stored as is.
        isolation =(tagISOLATION)_isolation;
    }
}

public class TelsalinCommandLineAttribute : Attribute
{
    public string cmdLine;

    public TelsalinCommandLineAttribute(string cmdline)
    {
        cmdLine = cmdline;
    }
}
