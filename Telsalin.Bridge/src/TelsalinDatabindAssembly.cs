/*
 * Creates three run-only dynamic assemblies, one each for rows, namespaces and handlers, when the
 * class is first used, and returns them through static getters. The static constructor guarantees
 * they exist before any getter returns. count is private, starts at 0 and is never changed in this
 * class, so every name ends in "_0".
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

public class TelsalinDatabindAssembly
{
    static AssemblyBuilder _row_assembly = null;
    static AssemblyBuilder _ns_assembly = null;
    static AssemblyBuilder _handler_assembly = null;
    static int count = 0;

    static TelsalinDatabindAssembly()
    {
        CreateAssemblies();
    }

    private static void CreateAssemblies()
    {
        // One AssemblyName object is reused, and its Name is changed before each
        // DefineDynamicAssembly call so that each assembly gets its own name.
        AssemblyName assemblyName = new AssemblyName();
        int c = count;
        assemblyName.Name = "Telsalin APL Databinding Rows Assembly_" + c.ToString();
        // Run access lets the emitted types execute in this domain, but the assemblies cannot be
        // saved to disk.
        _row_assembly = System.AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);

        int n = count;
        assemblyName.Name = "Telsalin APL Databinding Namespace Assembly_" + n.ToString();
        _ns_assembly = System.AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);

        int h = count;
        assemblyName.Name = "Telsalin APL Databinding Handler Assembly_" + h.ToString();
        _handler_assembly = System.AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
    }

    /// <summary>
    /// Each getter returns the instance created in the static constructor, so repeated calls share
    /// one assembly per role.
    /// </summary>
    public static AssemblyBuilder GetRowAssembly()
    {
        return _row_assembly;
    }
    public static AssemblyBuilder GetNSAssembly()
    {
        return _ns_assembly;
    }

    public static AssemblyBuilder GetHandlerAssembly()
    {
        return _handler_assembly;
    }
}
