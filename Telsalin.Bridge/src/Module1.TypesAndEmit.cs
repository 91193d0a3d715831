/*
 * Lets the native interpreter work with .NET objects and with types built at run time. Native
 * callers hold .NET objects through tagGCHANDLE pointers. SaveObject turns an object into such a
 * handle, GetSavedObject reads the GCHandle stored in the handle's first eight bytes back into the
 * object, and DeleteSavedObject reads it and then destroys it. Reflection helpers answer questions
 * about saved types, such as default properties, member flags, interface members and override
 * targets. The _Emit, _NewNamespace and _Finalize entry points pass emission requests to the
 * TelsalinWorkspace and TelsalinNamespace objects behind their handles. GetDelegateType builds a
 * type once per name, whose Invoke packs its arguments and calls ToTelsalin.Call.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Runtime.InteropServices;
using Telsalin;
#pragma warning disable 162, 414, 219
internal partial class Module1
{
    /// <summary>
    /// Reports the system error to the interpreter first, then throws TelsalinSyserrorException
    /// with the same code, so control never returns normally to the caller.
    /// </summary>
    internal unsafe static void _InSysError(sTelsalinInterfaces* sdyalog, int code)
    {
        InterpreterHadSyserror(sdyalog, code);
        throw new TelsalinSyserrorException(code);
    }

    /// <summary>
    /// Walks the current stack starting at frame allowed+1 (frame 0 is this method) and returns
    /// true as soon as any frame's method is declared in this assembly. With allowed = 0 the direct
    /// caller is included; each extra unit of allowed skips one more calling frame. The attribute
    /// marshals the result as a single byte for native callers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BridgeOnStack(int allowed)
    {
        int f;
        StackTrace st = new StackTrace();
        for (f = allowed + 1; f < st.FrameCount; ++f)
        {
            if (st.GetFrame(f).GetMethod().DeclaringType.Assembly == Assembly.GetExecutingAssembly())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the current managed stack as one string per frame, with the bridge's own frames
    /// around its entry points removed. Dropped entries are set to null, and the survivors are
    /// copied in order into an array sized to exactly their count.
    /// </summary>
    internal static string[] GenerateStack()
    {
        string tag;
        string[] stack_parts;
        int i;
        int j;
        int replen;
        int line_no;
        tag = Environment.StackTrace;
        char[] separator = { '\n', '\r' };
        // Where lines end in \r\n, splitting on \n and \r separately leaves an empty string
        // between the two characters. The next loop shifts later entries left over each empty one
        // and nulls the freed last slot.
        stack_parts = tag.Split(separator);
        for (j = 0; j < stack_parts.Length; ++j)
        {
            string element;
            element = stack_parts[j];
            if (null != element && 0 == element.Length)
            {
                for (i = j; i < stack_parts.Length - 1; ++i)
                    stack_parts[i] = stack_parts[i + 1];
                stack_parts[i] = null;
            }
        }
        replen = 0;
        const string ToTelsalin_Func = "ToTelsalin.Call(";
        const string ToDy_Delegates = "ToTelsalinDelegates.Load(";
        const string ws_enter_critical = "ThreadSync.StartSync(";
        for (j = 0; j < stack_parts.Length; ++j)
        {
            string element;
            element = stack_parts[j];
            if (null != element)
            {
                int sublen;
                // Drops the six leading characters, the "   at " prefix in the usual
                // Environment.StackTrace format, so the StartsWith tests below see the method name
                // first.
                stack_parts[j] = element.Remove(0, 6);
                // Frames are listed innermost first, so clearing the entries before j removes
                // frames that ran inside this call. Example: a match at j = 9 clears entries 3
                // through 9, while a match at j = 2 clears only 0 through 2 because sublen is
                // capped at j.
                if (stack_parts[j].StartsWith(ToTelsalin_Func))
                {
                    sublen = (j < 6) ? (j) : (6);
                    Array.Clear(stack_parts, j - sublen, sublen + 1);
                    continue;
                }
                if (stack_parts[j].StartsWith(ToDy_Delegates))
                {
                    // Clears this frame and the four entries listed before it.
                    Array.Clear(stack_parts, j - 4, 5);
                    continue;
                }
                if (stack_parts[j].StartsWith(ws_enter_critical))
                {
                    // Clears this frame and the six entries listed before it.
                    Array.Clear(stack_parts, j - 6, 7);
                    continue;
                }
            }
        }
        // Counts the surviving entries so the result array has no null gaps.
        for (i = 0, line_no = stack_parts.Length; i < line_no; ++i)
            if (null != stack_parts[i])
                ++replen;
        string[] st;
        st = new string[replen];
        for (i = 0, j = 0; j < stack_parts.Length; ++j)
        {
            string element;
            element = stack_parts[j];
            if (null != element)
                st[i++] = element;
        }
        return st;
    }

    /// <summary>
    /// Maps an array's rank to the matching ArrayIndexerN generic type closed over t. Rank 1 gives
    /// ArrayIndexer1&lt;t&gt;, and rank 3 (switch value 2) gives ArrayIndexer3&lt;t&gt;. Ranks
    /// above 15 fall to default and give null.
    /// </summary>
    internal static Type GetArrayIndexerType(Array arr, Type t)
    {
        switch ((arr.Rank - 1))
        {
            case 0:
                return typeof(ArrayIndexer1<>).MakeGenericType(t);
            case 1:
                return typeof(ArrayIndexer2<>).MakeGenericType(t);
            case 2:
                return typeof(ArrayIndexer3<>).MakeGenericType(t);
            case 3:
                return typeof(ArrayIndexer4<>).MakeGenericType(t);
            case 4:
                return typeof(ArrayIndexer5<>).MakeGenericType(t);
            case 5:
                return typeof(ArrayIndexer6<>).MakeGenericType(t);
            case 6:
                return typeof(ArrayIndexer7<>).MakeGenericType(t);
            case 7:
                return typeof(ArrayIndexer8<>).MakeGenericType(t);
            case 8:
                return typeof(ArrayIndexer9<>).MakeGenericType(t);
            case 9:
                return typeof(ArrayIndexer10<>).MakeGenericType(t);
            case 10:
                return typeof(ArrayIndexer11<>).MakeGenericType(t);
            case 11:
                return typeof(ArrayIndexer12<>).MakeGenericType(t);
            case 12:
                return typeof(ArrayIndexer13<>).MakeGenericType(t);
            case 13:
                return typeof(ArrayIndexer14<>).MakeGenericType(t);
            case 14:
                return typeof(ArrayIndexer15<>).MakeGenericType(t);
            default:
                return null;
        }
    }

    /// <summary>
    /// Finds the default indexed property of obj's type t and returns a handle to the PropertyInfo
    /// array named by its [DefaultMember] attribute, inherited attributes included. Arrays carry no
    /// such attribute, so they are wrapped in an ArrayIndexerN object whose handle goes to
    /// *gc_indexer, and the search is repeated on the wrapper. A non-array type with no attribute,
    /// or a type with more than one, gives null. Any exception is shown through _DisplayException
    /// and also gives null.
    /// </summary>
    internal unsafe static tagGCHANDLE* _FindNetDefaultProp(sTelsalinInterfaces* sdyalog, object obj, Type t, tagGCHANDLE** gc_indexer, uint* fnsyn)
    {
        PropertyInfo[] pi;
        MemberInfo[] ma;
        object[] attrs;
        object idxer;
        Type cast_as;
        cast_as = null;
        idxer = null;
        ma = null;
        pi = null;
        try
        {
            object[] constructor_args;
            Type defaultMember_type;
            constructor_args = null;
            defaultMember_type = typeof(DefaultMemberAttribute);
            attrs = t.GetCustomAttributes(defaultMember_type, true);
            if (0 == attrs.Length && t.IsArray)
            {
                constructor_args = new object[1];
                constructor_args[0] = obj;
                cast_as = GetArrayIndexerType((Array)(obj), t.GetElementType());
                idxer = Activator.CreateInstance(cast_as, constructor_args);
                *gc_indexer = SaveObject(idxer);
                // The recursive call passes null for gc_indexer, which is written only in this
                // array branch.
                return _FindNetDefaultProp(sdyalog, idxer, cast_as, null, fnsyn);
            }
            else if (1 == attrs.Length)
            {
                int j;
                string def_member_name;
                def_member_name = (attrs[0] as DefaultMemberAttribute).MemberName;
                ma = t.FindMembers(MemberTypes.Property, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public, 
                    System.Type.FilterName, def_member_name);
                pi = new PropertyInfo[ma.Length];
                *fnsyn = 0;
                for (j = 0; j < ma.Length; ++j)
                {
                    pi[j] = ma[j] as PropertyInfo;
                    if (0 == *fnsyn)
                    {
                        ParameterInfo[] pp;
                        pp = pi[j].GetIndexParameters();
                        if (pp.Length > 0)
                            *fnsyn |= 0x4u;
                    }
                }
                // A name that matches no property still returns a handle, to an empty array.
                return SaveObject(pi);
            }
        }
        catch (Exception e)
        {
            _DisplayException(sdyalog, e, 0);
        }

        return null;
    }

    /// <summary>
    /// Resolves a class by name: as a nested type of the saved type when ptype is non-null,
    /// otherwise through _IsType with the ac handle. The result, found or not, is saved and its
    /// handle returned.
    /// </summary>
    internal unsafe static tagGCHANDLE* _GetMyType(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ptype, tagGCHANDLE* ac, char* name)
    {
        string class_name;
        Type cls;
        class_name = new string(name);
        if (null != ptype)
            cls = ((Type)GetSavedObject(ptype)).GetNestedType(class_name);
        else
            cls = _IsType(ac, class_name);
        return SaveObject(cls);
    }

    /// <summary>
    /// Concatenates all followed by some without removing duplicates: {A,B} and {B,C} give
    /// {A,B,B,C}.
    /// </summary>
    internal static Type[] UnionTypes(Type[] all, Type[] some)
    {
        int i;
        int j;
        Type[] union;
        int nall;
        nall = all.Length;
        union = new Type[some.Length + nall];
        for (i = 0; i < all.Length; i++)
            union[i] = all[i];
        for (j = 0; j < some.Length; j++)
            union[i++] = some[j];
        return union;
    }

    /// <summary>
    /// Returns the members of some that are absent from all, in some's order and keeping some's own
    /// repeats. Example: all {A,B} and some {B,C,C} give {C,C}. Each test is a linear scan, so the
    /// cost grows with the product of the two lengths.
    /// </summary>
    internal static Type[] TypeDifference(Type[] all, Type[] some)
    {
        int i;
        int j;
        int l;
        System.Collections.ArrayList diff;
        diff = new System.Collections.ArrayList();
        for (j = 0; j < some.Length; ++j)
        {
            bool found;
            for (i = 0, found = false; i < all.Length; ++i)
                found |= all[i] == some[j];
            if (!found)
                diff.Add(some[j]);
        }
        Type[] tdiff;
        tdiff = new Type[diff.Count];
        Array a;
        a = diff.ToArray(typeof(Type));
        for (l = 0; l < diff.Count; l++)
            tdiff[l] = a.GetValue(l) as Type;
        return tdiff;
    }

    /// <summary>
    /// Reports flags for the first method, public or not, instance or static, whose name equals the
    /// nlen characters at name. Further overloads are not examined, and no match gives 0.
    /// </summary>
    internal unsafe static uint _GetMemberFlags(tagGCHANDLE* type, char* name, ulong nlen)
    {
        uint mf;
        MemberInfo[] ma;
        string method_name;
        object ty;
        ty = GetSavedObject(type);
        method_name = AVToString(name, nlen);
        mf = 0;
        ma = ((Type)ty).FindMembers(MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic, Type.FilterName, method_name);
        if (ma.Length > 0)
        {
            // Bit 0x8000 marks a virtual method and 0x40 a static one; 0x1 comes from the Public
            // access bits of the method attributes.
            mf = ((((MethodBase)(ma[0])).Attributes & MethodAttributes.Virtual) == 0) ? (mf) : (0x8000u);
            if ((((MethodBase)(ma[0])).Attributes & MethodAttributes.Static) != 0)
                mf |= 0x40u;
            if ((((MethodBase)(ma[0])).Attributes & MethodAttributes.Public) != 0)
                mf |= 0x1u;
        }
        return mf;
    }
    /// <summary>
    /// Returns 1 when cType has a public method with the same name and parameter types as the
    /// public instance method on the interface iType named by the first n_len characters at name.
    /// It returns 0 otherwise, including when the interface has no such method.
    /// </summary>
    internal unsafe static uint _ClassImplementsMember(tagGCHANDLE* cType, tagGCHANDLE* iType, char* name, ulong n_len)
    {
        int i;
        string methodName;
        Type[] tParams;
        Type cls;
        Type iface;
        MethodInfo imethod;
        MethodInfo rc;
        ParameterInfo[] parms;
        cls = GetSavedType(null, cType);
        iface = GetSavedType(null, iType);
        methodName = new string(name, 0, (int)(n_len));
        // GetMethod with only a name and flags throws AmbiguousMatchException when the interface
        // has several overloads of that name.
        imethod = iface.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
        rc = null;
        if (null != imethod)
        {
            parms = imethod.GetParameters();
            tParams = new Type[parms.Length];
            for (i = 0; i < tParams.Length; ++i)
                tParams[i] = parms[i].ParameterType;
            // This overload searches public instance and static methods, and the parameter types
            // must match exactly and in order.
            rc = cls.GetMethod(methodName, tParams);
        }
        return (uint)(((MethodInfo)null != rc) ? 1 : 0);
    }

    /// <summary>
    /// Both wrappers call ObjectToPockCore. This one passes 1 and no handle flags and returns the
    /// result as a number. ObjectToNewPock passes 0 and the caller's gchandle_flags and returns the
    /// Pocket pointer.
    /// </summary>
    internal unsafe static long ObjectToPock(sTelsalinInterfaces* sdyalog, object obj)
    {
        return (long)ObjectToPockCore(sdyalog, obj, 1, 0);
    }

    internal unsafe static Pocket* ObjectToNewPock(sTelsalinInterfaces* sdyalog, object obj, uint gchandle_flags)
    {
        return ObjectToPockCore(sdyalog, obj, 0, gchandle_flags);
    }

    /// <summary>
    /// The length is cast to int, so it must fit in int's range.
    /// </summary>
    internal unsafe static string AVToString(char* buf, ulong len)
    {
        return new string(buf, 0, (int)len);
    }

    /// <summary>
    /// Reads characters up to the first null character.
    /// </summary>
    internal unsafe static string AVToString(char* buf)
    {
        return new string(buf);
    }

    /// <summary>
    /// Writes the bit val into arrayPtr at index elem as 0 or 1, as a bool, a decimal or, for any
    /// other as_type, a byte; any nonzero val counts as 1. When inc is nonzero, elem is then moved
    /// to the next index in row-major order.
    /// </summary>
    internal static void SetBitElement(Array arrayPtr, int val, long[] elem, long[] dims, int inc, int as_type)
    {
        int i;
        int j;
        byte bval;
        decimal dval;
        bool bbit_val;
        int rank;
        rank = dims.Length;
        switch (as_type)
        {
            case (int)DataType.apl_bool:
                bbit_val = (val == 0) ? (false) : (true);
                arrayPtr.SetValue(bbit_val, elem);
                break;
            case (int)DataType.apl_decimal:
                dval = (val == 0) ? (0) : (1);
                arrayPtr.SetValue(dval, elem);
                break;
            default:
                bval = (val == 0) ? (byte)0 : (byte)1;
                arrayPtr.SetValue(bval, elem);
                break;
        }
        if (inc != 0)
        {
            // Odometer step: the last index is increased, and each index that reaches its
            // dimension is reset to 0 with a carry into the index on its left, checked from right
            // to left. Example: dims {2,3} and elem {0,2} give {0,3}, which becomes {1,0}.
            elem[rank - 1] = elem[rank - 1] + 1;
            i = rank - 1;
            if (i >= 0)
            {
                j = i - 1;
                while (true)
                {
                    if (elem[i] >= dims[i])
                    {
                        elem[j] = elem[j] + 1;
                        elem[i] = 0;
                    }
                    i = i + -1;
                    j = j + -1;
                    if (i < 0)
                        break;
                }
            }
        }
    }
    internal unsafe static void TraceHandle(string desc, tagGCHANDLE* handle)
    {
        return;
    }

    /// <summary>
    /// The handle memory holds the GCHandle's IntPtr as a 64-bit value in its first eight bytes; it
    /// is turned back into a GCHandle and its Target returned. An invalid handle or any exception
    /// gives null instead of an error.
    /// </summary>
    internal unsafe static object GetSavedObject(tagGCHANDLE* i)
    {
        object o;
        o = null;
        try
        {
            if (IsValidHandle(i))
            {
                GCHandle h;
                h = (GCHandle)((IntPtr)(*((long*)(i))));
                o = h.Target;
            }
        }
        catch (Exception)
        {
        }

        return o;
    }

    internal unsafe static void _DumpObjectsToPocket(void* vdyalog, void* lp)
    {
        CreateDumpObjectsPocket(vdyalog, lp, 0);
    }

    /// <summary>
    /// HeapAlloc flag 8 is HEAP_ZERO_MEMORY, so the block starts zeroed; ProcessFree releases it
    /// back to the same process heap.
    /// </summary>
    internal unsafe static void* ProcessAlloc(ulong size)
    {
        return HeapAlloc(GetProcessHeap(), 8u, size);
    }

    internal unsafe static void ProcessFree(void* ptr)
    {
        HeapFree(GetProcessHeap(), 0, ptr);
    }
    internal unsafe static tagGCHANDLE* AllocHandle()
    {
        // Allocates a zeroed 64-byte block from the process heap to hold a handle; the methods
        // here read only its first eight bytes, as the GCHandle.
        return (tagGCHANDLE*)HeapAlloc(GetProcessHeap(), 8u, 64ul);
    }

    /// <summary>
    /// A Normal GCHandle keeps the object reachable but does not pin it, so the collector may still
    /// move it.
    /// </summary>
    internal unsafe static tagGCHANDLE* SaveObject(object @object)
    {
        return DoSaveObject(@object, GCHandleType.Normal);
    }

    /// <summary>
    /// Reads the target before destroying the handle, so the caller still gets the object back.
    /// </summary>
    internal unsafe static object DeleteSavedObject(tagGCHANDLE* handle)
    {
        object o;
        o = GetSavedObject(handle);
        DestroyHandle(handle);
        return o;
    }

    /// <summary>
    /// Returns 1 when the handle is allocated and has a non-null target, 0 when it is not allocated
    /// or has no target, and uint.MaxValue if reading it throws. A handle that IsValidHandle
    /// rejects also gives 1, because rc starts at 1.
    /// </summary>
    internal unsafe static uint IsAllocated(tagGCHANDLE* i)
    {
        uint rc;
        rc = 1;
        if (IsValidHandle(i))
        {
            try
            {
                GCHandle h;
                h = (GCHandle)((IntPtr)(*((long*)(i))));
                rc = (((h.IsAllocated && null != h.Target))) ? ((uint)1) : 0u;
            }
            catch (Exception)
            {
                rc = uint.MaxValue;
            }
        }
        return rc;
    }

    /// <summary>
    /// Returns 1 only when both handles resolve to non-null objects that are the same instance.
    /// Identity is by reference, so two equal but separate objects give 0.
    /// </summary>
    internal unsafe static int _SameReference(tagGCHANDLE* id1, tagGCHANDLE* id2)
    {
        object obj1;
        object obj2;
        int rc;
        rc = 0;
        try
        {
            obj1 = GetSavedObject(id1);
            obj2 = GetSavedObject(id2);
            if (null != obj1 && null != obj2)
                rc = (object.ReferenceEquals(obj1, obj2)) ? 1 : 0;
            else
                return 0;
        }
        catch (Exception)
        {
        }
        return rc;
    }
    /// <summary>
    /// Converts in place; only codes below 256 are looked up, so wider characters pass through
    /// unchanged.
    /// </summary>
    internal unsafe static void AVtoW3(sTelsalinInterfaces* sdyalog, char* cp, ulong len)
    {
        // ⎕AV positions to Unicode, through the engine's table (unchanged until it is set).
        if (null != AVTable)
            for (ulong i = 0; i < len; i++)
                if (cp[i] < 256)
                    cp[i] = AVTable[cp[i]];
    }
    internal unsafe static void W3toAV(sTelsalinInterfaces* sdyalog, char* cp, ulong len)
    {
        // Unicode to ⎕AV positions; characters outside ⎕AV stay as they are.
        if (null != AVTable)
            for (ulong i = 0; i < len; i++)
            {
                // A linear search for each character; when a character occurs more than once in
                // the table, its first position wins.
                int k = Array.IndexOf(AVTable, cp[i]);
                if (k >= 0)
                    cp[i] = (char)k;
            }
    }

    internal unsafe static int ReadAssembly(sTelsalinInterfaces* sdyalog, Assembly Ass)
    {
        return new MetadataReader(sdyalog).ReadAssembly(Ass);
    }
    /// <summary>
    /// Reads the metadata of the whole assembly that holds t, not just t itself; 0 is returned when
    /// the module or its assembly is missing.
    /// </summary>
    internal unsafe static int ReadMetadata(sTelsalinInterfaces* sdyalog, Type t)
    {
        Module m;
        Assembly a;
        int rc;
        rc = 0;
        m = t.Module;
        if (null != m)
        {
            a = m.Assembly;
            if (null != a)
                rc = new MetadataReader(sdyalog).ReadAssembly(a);
        }
        return rc;
    }

    /// <summary>
    /// Reads every assembly loaded in the current AppDomain, each with a fresh MetadataReader, and
    /// returns the sum of their ReadAssembly results.
    /// </summary>
    internal unsafe static int _ListAllMetaData(sTelsalinInterfaces* sdyalog)
    {
        int l;
        int j;
        Assembly[] a;
        a = AppDomain.CurrentDomain.GetAssemblies();
        j = 0;
        for (l = 0; l < a.Length; l++)
        {
            Assembly ass;
            MetadataReader mdr;
            ass = a[l];
            mdr = new MetadataReader(sdyalog);
            j = j + mdr.ReadAssembly(ass);
        }
        return j;
    }
    /// <summary>
    /// Type.GetType returns null for a name it cannot resolve, which gives 0 here; otherwise the
    /// whole assembly of the type is read.
    /// </summary>
    internal unsafe static int _InstallMetaDataForType(sTelsalinInterfaces* sdyalog, string type)
    {
        Type t;
        int r;
        r = 0;
        t = Type.GetType(type);
        if (null != t)
        {
            r = ReadMetadata(sdyalog, t);
        }
        return r;
    }

    /// <summary>
    /// AssemblyBuilder derives from Assembly, so the upcast needs no conversion.
    /// </summary>
    internal static Assembly CastAssembly(System.Reflection.Emit.AssemblyBuilder ab)
    {
        return ab;
    }

    /// <summary>
    /// Returns the text after the last dot: "System.Text.StringBuilder" gives "StringBuilder", and
    /// a name with no dots is returned whole.
    /// </summary>
    internal static string LastName(string FullName)
    {
        char separator;
        separator = '.';
        string[] path;
        path = FullName.Split(separator);
        return path[path.Length - 1];
    }

    internal unsafe static void* AllocAndInitSTelsalinForDLL(HINSTANCE__* hDll)
    {
        return AllocAndInitSTelsalinForDLL(hDll, (TelsalinInterpreter)null);
    }

    /// <summary>
    /// Interlocked.Read makes the 64-bit read atomic even on platforms where a plain long read is
    /// not.
    /// </summary>
    internal static long ToTelsalinCreateCount()
    {
        return Interlocked.Read(ref ToTelsalin.CreateCount);
    }
    internal static long ToTelsalinDisposeCount()
    {
        return Interlocked.Read(ref ToTelsalin.DisposeCount);
    }
    internal unsafe static sTelsalinInterfaces* ToTelsalin_InterfacesFromObject(object obj)
    {
        return ToTelsalin.InterfacesFromObject(obj);
    }

    /// <summary>
    /// Creates the workspace object for emission and returns its handle; a failure is shown through
    /// _DisplayException and returns a null handle.
    /// </summary>
    internal unsafe static tagGCHANDLE* _NewWorkspace(sTelsalinInterfaces* sdyalog, tagDYALOGWORKSPACEINFO* info, long ptrs)
    {
        TelsalinWorkspace ws;
        tagGCHANDLE* rc;
        rc = (tagGCHANDLE*)0;
        try
        {
            ws = new TelsalinWorkspace(sdyalog, info, ptrs);
            rc = SaveObject(ws);
        }
        catch (Exception e)
        {
            _DisplayException(sdyalog, e, 0);
        }
        return rc;
    }

    /// <summary>
    /// The three _Emit methods resolve the workspace and namespace handles with as. Each handle
    /// must hold the right type, or the call on the null result throws; whenever they return, they
    /// return 1.
    /// </summary>
    internal unsafe static int _EmitFunction(tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* fn)
    {
        TelsalinNamespace dns;
        TelsalinWorkspace dws;
        dns = GetSavedObject(ns) as TelsalinNamespace;
        dws = GetSavedObject(ws) as TelsalinWorkspace;
        dns.EmitFunctionOverloads(dws._NamespaceDictionary, fn);
        return 1;
    }
    internal unsafe static int _EmitField(tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* fld, ulong flags)
    {
        TelsalinNamespace dns;
        TelsalinWorkspace dws;
        dns = GetSavedObject(ns) as TelsalinNamespace;
        dws = GetSavedObject(ws) as TelsalinWorkspace;
        dns.EmitField(dws._NamespaceDictionary, fld, flags);
        return 1;
    }
    internal unsafe static int _EmitEvent(tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* @event)
    {
        TelsalinNamespace dns;
        TelsalinWorkspace dws;
        dns = GetSavedObject(ns) as TelsalinNamespace;
        dws = GetSavedObject(ws) as TelsalinWorkspace;
        dns.EmitEvent(dws._NamespaceDictionary, @event);
        return 1;
    }

    /// <summary>
    /// Creates a namespace nested in the namespace behind hNS when hNS is non-null, otherwise a
    /// top-level one in the workspace behind hWS, and returns a handle to the new object.
    /// </summary>
    internal unsafe static tagGCHANDLE* _NewNamespace(tagGCHANDLE* hWS, tagGCHANDLE* hNS, LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* hac, uint flags)
    {
        TelsalinNamespace parent;
        tagGCHANDLE* rc;
        if (hNS != (tagGCHANDLE*)0)
        {
            parent = GetSavedObject(hNS) as TelsalinNamespace;
            rc = SaveObject(parent.AddNamespace(Class, id, name, @base, ints, file, hac, flags));
        }
        else
        {
            TelsalinWorkspace hws = GetSavedObject(hWS) as TelsalinWorkspace;
            rc = SaveObject(hws.AddNamespace(Class, id, name, @base, ints, file, hac, flags));
        }
        return rc;
    }

    internal unsafe static tagGCHANDLE* _FinalizeWorkspace(tagGCHANDLE* hEmit, char* name, char* resource, char* wsid)
    {
        TelsalinWorkspace dws;
        dws = GetSavedObject(hEmit) as TelsalinWorkspace;
        return dws.FinalizeWorkspace(name, resource, wsid);
    }

    internal unsafe static Type _GetTypeBuilder(tagGCHANDLE* hEmit)
    {
        TelsalinNamespace dns = GetSavedObject(hEmit) as TelsalinNamespace;
        return (Type)dns._TypeBuilder;
    }

    internal unsafe static int _FinalizeNamespace(tagGCHANDLE* hEmit, LOCALP* Class)
    {
        TelsalinNamespace dns;
        dns = GetSavedObject(hEmit) as TelsalinNamespace;
        return dns.FinalizeNamespace(Class);
    }
    internal static System.Reflection.Emit.AssemblyBuilder GetDelegateAssembly()
    {
        return TelsalinDelegateAssembly.GetAssembly();
    }
    /// <summary>
    /// Returns the first type whose simple name equals Name, compared case-sensitively. Namespaces
    /// are not compared, so same-named types in different namespaces resolve to whichever is listed
    /// first.
    /// </summary>
    internal static Type FindType(Assembly assembly, string Name)
    {
        int i;
        var types = assembly.GetTypes();
        for (i = 0; i < types.Length; ++i)
        {
            if (0 == String.Compare(types[i].Name, Name))
                return types[i];
        }
        return null;
    }
    /// <summary>
    /// The emitted constructor takes (nint, nint, int, int, string, object, object). Its first four
    /// arguments and the last object are forwarded to the ToTelsalin(nint, nint, int, int, object)
    /// constructor, with a literal 0 in place of the fourth int.
    /// </summary>
    internal static void EmitDelegateConstructor(System.Reflection.Emit.TypeBuilder tBuilder, System.Reflection.Emit.FieldBuilder[] fields)
    {
        // Parameters of the new constructor; in its IL, argument 0 is the instance and these are
        // arguments 1 to 7.
        Type[] constructor_args;
        ConstructorInfo toTelsalinCtor;
        constructor_args = new Type[7];
        constructor_args[0] = typeof(nint);
        constructor_args[1] = typeof(nint);
        constructor_args[2] = typeof(int);
        constructor_args[3] = typeof(int);
        constructor_args[4] = typeof(string);
        constructor_args[5] = typeof(object);
        constructor_args[6] = typeof(object);
        ConstructorBuilder constructor = TypeBuilder_DefineConstructor(tBuilder, constructor_args);
        ILGenerator il = constructor.GetILGenerator();
        constructor_args = new Type[5];
        constructor_args[0] = typeof(nint);
        constructor_args[1] = typeof(nint);
        constructor_args[2] = typeof(int);
        constructor_args[3] = typeof(int);
        constructor_args[4] = typeof(object);
        toTelsalinCtor = typeof(ToTelsalin).GetConstructor(constructor_args);
        // The instance is pushed first so that it lies under the new ToTelsalin object when Stfld
        // stores that object in $ToTelsalin.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldarg_2);
        il.Emit(OpCodes.Ldarg_3);
        il.Emit(OpCodes.Ldc_I4, 0);
        il.Emit(OpCodes.Ldarg, (int)7);
        il.Emit(OpCodes.Newobj, toTelsalinCtor);
        il.Emit(OpCodes.Stfld, (FieldInfo)(fields[0]));

        // $inst gets argument 4, the fourth int, which the ToTelsalin constructor did not receive.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg, (int)4);
        il.Emit(OpCodes.Stfld, (FieldInfo)(fields[1]));

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg, (int)5);
        il.Emit(OpCodes.Stfld, (FieldInfo)(fields[2]));

        // $owner gets the first object argument, and $weaks gets the last, which was also passed
        // to ToTelsalin.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg, (int)6);
        il.Emit(OpCodes.Stfld, (FieldInfo)(fields[4]));

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg, (int)7);
        il.Emit(OpCodes.Stfld, (FieldInfo)(fields[5]));

        il.Emit(OpCodes.Ret);
    }

    /// <summary>
    /// Returns the type named name from the shared delegate assembly, building it on first request.
    /// A new type gets six private fields, the constructor from EmitDelegateConstructor, and an
    /// Invoke method with method's parameters and return type. Later calls with the same name reuse
    /// the built type and ignore method. With no delegate assembly the result is null.
    /// </summary>
    internal static Type GetDelegateType(string name, string fn, MethodInfo method)
    {
        Type delegateType;
        int k;
        int p;
        ILGenerator il;
        Type[] pp;
        System.Reflection.Emit.AssemblyBuilder assemblyBuilder;
        FieldBuilder[] fields;
        TypeBuilder typeBuilder;
        ParameterInfo[] parameters;
        int i;
        int j;
        int replen;
        int n;
        assemblyBuilder = TelsalinDelegateAssembly.GetAssembly();
        delegateType = null;
        if ((AssemblyBuilder)null != assemblyBuilder)
        {
            delegateType = FindType(assemblyBuilder, name);
            if (null == delegateType)
            {
                string module_name;
                // Each new type is defined in its own dynamic module named after it, for example
                // Foo_Module for Foo.
                module_name = new StringBuilder(name).Append("_Module").ToString();
                typeBuilder = assemblyBuilder.DefineDynamicModule(module_name).DefineType(name, TypeAttributes.Public, (Type)null);
                Type toTelsalinType;
                fields = new FieldBuilder[6];
                toTelsalinType = typeof(ToTelsalin);
                fields[0] = typeBuilder.DefineField("$ToTelsalin", toTelsalinType, FieldAttributes.Private);
                fields[1] = typeBuilder.DefineField("$inst", typeof(int), FieldAttributes.Private);
                fields[2] = typeBuilder.DefineField("$FnName", typeof(string), FieldAttributes.Private);
                fields[3] = typeBuilder.DefineField("$cls", typeof(int), FieldAttributes.Private);
                fields[4] = typeBuilder.DefineField("$owner", typeof(object), FieldAttributes.Private);
                fields[5] = typeBuilder.DefineField("$weaks", typeof(object), FieldAttributes.Private);
                EmitDelegateConstructor(typeBuilder, fields);
                parameters = (method.GetParameters());
                k = parameters.Length;
                pp = new Type[k];
                for (p = 0; p < parameters.Length; ++p)
                    pp[p] = parameters[p].ParameterType;
                MethodBuilder mb = TypeBuilder_DefineMethod(typeBuilder, "Invoke", method.ReturnType, pp);

                il = mb.GetILGenerator();
                // Parameter positions start at 1 because position 0 stands for the return value.
                for (n = 0; n < parameters.Length; ++n)
                    mb.DefineParameter(n + 1, parameters[n].Attributes, parameters[n].Name);

                // The stack is built in the argument order of ToTelsalin.Call. That order is: the
                // instance, the function name, null, $inst, the argument count, then the
                // arguments, the return type and 0.
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, (FieldInfo)(fields[0]));
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, (FieldInfo)(fields[2]));
                il.Emit(OpCodes.Ldnull);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, (FieldInfo)(fields[1]));
                il.Emit(OpCodes.Ldc_I4, (int)(pp.Length));
                // The arguments are passed as a single object: null for none, the argument itself
                // for one, otherwise an object[]. Example: for (int, string) the IL builds new
                // object[2], stores box(arg1) at 0 and arg2 at 1.
                switch (replen = (pp.Length))
                {
                    case 0:
                        il.Emit(OpCodes.Ldnull);
                        break;
                    case 1:
                        {
                            // Value types must be boxed to be passed as object; reference types
                            // are loaded as they are.
                            if (pp[0].IsValueType)
                            {
                                il.Emit(OpCodes.Ldarg, (int)1);
                                il.Emit(OpCodes.Box, pp[0]);
                            }
                            else
                                il.Emit(OpCodes.Ldarg_1);
                        }
                        break;
                    default:
                        {
                            il.Emit(OpCodes.Ldc_I4, (int)(replen));
                            il.Emit(OpCodes.Newarr, typeof(object));
                            for (i = 0; i < pp.Length;)
                            {
                                il.Emit(OpCodes.Dup);
                                il.Emit(OpCodes.Ldc_I4, i);
                                if (pp[i].IsValueType)
                                {
                                    j = i + 1;
                                    il.Emit(OpCodes.Ldarg, (int)(j));
                                    il.Emit(OpCodes.Box, pp[i]);
                                }
                                else
                                {
                                    j = i + 1;
                                    il.Emit(OpCodes.Ldarg, (int)(j));
                                }
                                il.Emit(OpCodes.Stelem_Ref);
                                // j already holds i+1, so this moves on to the next parameter.
                                i = j;
                            }
                            break;
                        }
                }
                // Void methods pass null as the return type; others pass the Type obtained at run
                // time from the return type's token.
                if (TelsalinNet.Utils.IsVoid(method.ReturnType))
                {
                    il.Emit(OpCodes.Ldnull);
                }
                else
                {
                    MethodInfo getTypeFromHandle;
                    getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
                    il.Emit(OpCodes.Ldtoken, method.ReturnType);
                    il.Emit(OpCodes.Call, getTypeFromHandle);
                }
                il.Emit(OpCodes.Ldc_I4, 0);
                il.Emit(OpCodes.Callvirt, toTelsalinType.GetMethod("Call"));
                // Call's result is dropped for void, unboxed for value types, and returned without
                // a cast for reference types.
                if ((Type)null == method.ReturnType || method.ReturnType.Equals(typeof(void)))
                    il.Emit(OpCodes.Pop);
                else if (method.ReturnType.IsValueType)
                    il.Emit(OpCodes.Unbox_Any, method.ReturnType);
                il.Emit(OpCodes.Ret);
                // CreateType completes the type; later requests for the same name find it through
                // FindType.
                delegateType = typeBuilder.CreateType();
            }
        }
        return delegateType;
    }

    internal unsafe static Delegate CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, LOCALP* p)
    {
        return CreateDelegate(sdyalog, t, p, 0);
    }

    internal static void _EmitClearAppDomain()
    {
        return;
    }

    /// <summary>
    /// Counts the function definitions from Fn that override a virtual instance method of the saved
    /// type. Each needs a method of the same name and argument types, public or not, that is
    /// virtual and has an equal, non-null return type.
    /// </summary>
    internal unsafe static uint _FindOverrideTargets(sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, tagGCHANDLE* hac, LOCALP* Fn)
    {
        int l;
        FunctionDefinition[] fdefs;
        Type cls;
        TelsalinNamespace ns;
        MethodInfo odef;
        uint num_hits;
        FunctionDefinition fdef;
        // The namespace object is built only to read the definitions of Fn and is not kept.
        ns = new TelsalinNamespace(sdyalog, hac);
        cls = GetSavedType(null, type);
        fdefs = ns.GetFunctionDefinitions(Fn);
        num_hits = 0;
        for (l = 0; l < fdefs.Length; l++)
        {
            fdef = fdefs[l];
            odef = cls.GetMethod(fdef.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Reflection.CallingConventions.Any, fdef.ArgTypes, null);
            if (null != odef)
            {
                Type o_t;
                o_t = odef.ReturnType;
                if (((Type)null == o_t) == ((Type)null == fdefs[l].ReturnType) && 0 != (odef.Attributes & MethodAttributes.Virtual) && null != o_t && o_t.Equals(fdefs[l].ReturnType))
                    ++num_hits;
            }
        }
        return num_hits;
    }
    /// <summary>
    /// Public, virtual and hide-by-sig, so the method can override a base method with the same
    /// signature.
    /// </summary>
    internal static MethodBuilder TypeBuilder_DefineVirtualMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        return _TypeBuilder.DefineMethod(name, MethodAttributes.HideBySig | MethodAttributes.Virtual | MethodAttributes.Public, Result, ArgTypes);
    }

    /// <summary>
    /// Hide-by-sig with Family access: the method is visible only to the type and its derived
    /// types, and it is not virtual.
    /// </summary>
    internal static MethodBuilder TypeBuilder_DefineMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes)
    {
        return _TypeBuilder.DefineMethod(name, MethodAttributes.HideBySig | MethodAttributes.Family, Result, ArgTypes);
    }

}
