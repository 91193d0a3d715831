using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

/*
 * This is a convenience class that can be brought within a using(){} statement,
 * so that the unmanaged resources it holds are released.
 * 
 * This class also takes care of determining the assembly name.
 */

class MetadataReader : IDisposable
{
    public unsafe sTelsalinInterfaces* sdyalog;
        
    unsafe void unsafe_dispose()
    {
        // Frees the handle only when it is non-null; Dispose clears the field afterwards, so a
        // second call frees nothing.
        if (null != sdyalog)
            Module1.ProcessFree(sdyalog);
    }

    unsafe void unsafe_finaliser()
    {
        if (null != sdyalog)
            Module1.ProcessFree(sdyalog);
    }

    /// <summary>
    /// Works on its own copy of the interface block, which Dispose or the finaliser frees.
    /// </summary>
    public unsafe MetadataReader(sTelsalinInterfaces* s)
    {
        sdyalog = (sTelsalinInterfaces*)Module1.ProcessAlloc((ulong)sizeof(sTelsalinInterfaces));
        *sdyalog = *s;
    }

    ~MetadataReader()
    {
        unsafe_finaliser();
    }

    /// <summary>
    /// Gives the engine the public types of the assembly, for name lookup; returns how many.
    /// </summary>
    public unsafe int ReadAssembly(Assembly Ass)
    {
        int n = 0;
        Type[] types;
        try
        {
            types = Ass.GetExportedTypes();
        }
        catch (Exception)
        {
            return 0;
        }
        fixed (char* ass = GetAssemblyName(Ass))
        {
            foreach (Type t in types)
            {
                fixed (char* name = t.FullName)
                {
                    Module1.MetaAddType(sdyalog, ass, name);
                }
                n++;
            }
        }
        return n;
    }

    public string GetAssemblyName(Assembly Ass)
    {
        string name;
        AssemblyName fullname;
        
        // Uses the simple name when there is one, and otherwise the full display name.
        fullname = Ass.GetName();
        name = fullname.Name;
        if (null == name) 
            name = fullname.ToString();
        return name;
    }


    [HandleProcessCorruptedStateExceptions]
    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both branches do the same null-checked free; the flag does not change what is released.
        if (disposing)
        {
            if (null != sdyalog) Module1.ProcessFree(sdyalog);
        }
        else
            unsafe_dispose();
        sdyalog = null;
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
} ; // end class MetadataReader
