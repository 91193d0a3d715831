using System;
using System.Runtime.InteropServices;

/// <summary>
/// The fields of BRIDGE_INFO: what GetBridgeInfo reports about the bridge.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct BridgeInfoFields
{
    public int size;
    public int major, minor, build, revision;
    public fixed char name[248];
}

public partial class AppDomainThunksImplementation
{
    /// <summary>
    /// The bridge's version and full name; returns the size of the block.
    /// </summary>
    private unsafe static uint GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info)
    {
        BridgeInfoFields* f = (BridgeInfoFields*)info;
        System.Reflection.AssemblyName n = typeof(AppDomainThunksImplementation).Assembly.GetName();
        f->size = sizeof(BRIDGE_INFO);
        f->major = n.Version.Major;
        f->minor = n.Version.Minor;
        f->build = n.Version.Build;
        f->revision = n.Version.Revision;
        Module1.CopyString(n.FullName, f->name, 248);
        return (uint)sizeof(BRIDGE_INFO);
    }

    /// <summary>
    /// A delegate of the saved type that runs the function in lp, stored back in lp.
    /// </summary>
    private unsafe static int CreateTypedDelegate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int n)
    {
        try
        {
            *(long*)lp = Module1.ObjectToPock(sdyalog, Module1.CreateDelegate(sdyalog, (Type)Module1.GetSavedObject(t), lp, n));
            return 0;
        }
        catch (Exception e)
        {
            return Module1.ReturnException(sdyalog, Module1.GetInnerException(e));
        }
    }

    /// <summary>
    /// The exception's message (its inner exception's, when it wraps one) into buf, elsize bytes a
    /// character, at most mlen characters; returns the number written.
    /// </summary>
    private unsafe static int GetExceptionMessage(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* buf, uint elsize, int mlen)
    {
        Exception e = Module1.GetSavedObject(handle) as Exception;
        if (null == e)
            return 0;
        string msg = (null != e.InnerException ? e.InnerException : e).Message;
        int n = Math.Min(msg.Length, mlen);
        for (int i = 0; i < n; i++)
        {
            if (1 == elsize)
                ((byte*)buf)[i] = (byte)msg[i];
            else if (4 == elsize)
                ((int*)buf)[i] = msg[i];
            else
                buf[i] = msg[i];
        }
        return n;
    }

    private unsafe static tagGCHANDLE* GetTypeOf(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name)
    {
        Type t = Module1._IsType(ac, name);
        if (null == t)
            t = Module1.GetTypeFromCurrentDomain(new string(name));
        return null == t ? null : Module1.SaveObject(t);
    }

    /// <summary>
    /// A dyadic APL primitive (fn is its character) on two .NET objects: ∨ of two enum values
    /// combines their flags; comparisons and arithmetic run the operands' operator methods.
    /// </summary>
    private unsafe static int RunOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* res, int fn)
    {
        if ('∨' == fn && 0 != Module1.AddEnum(sdyalog, args, hl, hr, res))
            return 0;
        fixed (char* name = Module1.OperatorName((char)fn, false))
        {
            if (null == name)
                return 11;
            if ("=≠<≤>≥".IndexOf((char)fn) >= 0)
                return Module1.RunBoolOperator(sdyalog, args, hl, hr, res, name, fn);
            return Module1.RunBinaryOperator(sdyalog, args, hl, hr, res, name, fn);
        }
    }

    /// <summary>
    /// A monadic APL primitive on a .NET object; the result goes into args.
    /// </summary>
    private unsafe static int RunmOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hr, int fn)
    {
        fixed (char* name = Module1.OperatorName((char)fn, true))
        {
            if (null == name)
                return 11;
            return Module1.RunBinaryOperator(sdyalog, args, null, hr, args, name, fn);
        }
    }

    /// <summary>
    /// Keeps the engine's table of the 256 ⎕AV characters.
    /// </summary>
    private unsafe static int SetUnicodeTable(void* pThis, sTelsalinInterfaces* sdyalog, char* table)
    {
        Module1.AVTable = new string(table, 0, 256).ToCharArray();
        return 1;
    }

    /// <summary>
    /// The value in lp converted to the saved type, as a new handle. A failed conversion gives null;
    /// when raise is set its exception is handed to the engine too.
    /// </summary>
    private unsafe static tagGCHANDLE* delPockToType(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise)
    {
        try
        {
            return Module1.SaveObject(Module1.PockToType(sdyalog, *(long*)lp, -1, (Type)Module1.GetSavedObject(type)));
        }
        catch (Exception e)
        {
            if (0 != raise)
                Module1.ReturnException(sdyalog, Module1.GetInnerException(e));
            return null;
        }
    }

    /// <summary>
    /// Each item of the vector in lp converted to the type at the same position of the saved
    /// Type[], as a handle to an object[]; a failure as in delPockToType.
    /// </summary>
    private unsafe static tagGCHANDLE* delPockToTypes(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* types, int raise)
    {
        try
        {
            Type[] ts = (Type[])Module1.GetSavedObject(types);
            object[] values = new object[ts.Length];
            for (int i = 0; i < ts.Length; i++)
                values[i] = Module1.PockToType(sdyalog, *(long*)lp, 1 == ts.Length ? -1 : i, ts[i]);
            return Module1.SaveObject(values);
        }
        catch (Exception e)
        {
            if (0 != raise)
                Module1.ReturnException(sdyalog, Module1.GetInnerException(e));
            return null;
        }
    }
}
