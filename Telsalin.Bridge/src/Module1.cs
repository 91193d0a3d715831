/*
 * Connects an interpreter engine to .NET reflection. Native callers pass saved-object handles
 * (tagGCHANDLE*), raw char* strings and LOCALP argument slots, and these static helpers resolve
 * them with GetSavedObject. The helpers then do the reflection work: type and member lookup,
 * construction, field and default-property access, operators, assembly loading and AppDomain
 * setup. Results go back as SaveObject handles or as ObjectToPock values written into the slot.
 * Failures in the invoking helpers unwrap TargetInvocationException through GetInnerException,
 * then go to the ThreadMap when one is given and to ReturnException otherwise, while the lookup
 * helpers swallow errors and return 0, null or false.
 */
using System;

using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;


/// Module used only as a scope for methods
/// 
internal partial class Module1
{
    // un-trappable APL exception handling

    /// Maps a Telsalin exception to an application Error number
    /// <Returns>0 if not a Telsalin Exception</Returns>
    internal static int MapExceptionToError(Exception e)
    {

        // Walks the InnerException chain from the outside in. At each level the two message checks
        // come before the type check, and the first hit wins. Example: a TelsalinErrorException
        // wrapping a DEBUG CUTSTACK exception yields its own en, not 32774.
        while (e != null)
        {

            if (e.Message.Contains("DEBUG CUTSTACK"))
                return 32774;

            else if (e.Message.Contains("DEBUG RESET"))
                return 32775;

            else if (e.GetType().ToString().Equals("TelsalinErrorException"))

                return ((TelsalinErrorException)e).en;
            // Only reached when this level matched none of the three tests; the next pass examines
            // the wrapped exception.
            e = e.InnerException;
        }

        // Also reached at once when e is null on entry.
        return 0;
    }

    /// Checks if a .NET exception is due to DEBUG CUTSTACK or DEBUG RESET
    /// <param name="e">The Exception to check</param>
    /// <Returns>1 if CUTSTACK/RESET, else 0</Returns>
    internal static int IsCutbackException(Exception e)
    {
        // Both codes come only from the message checks in MapExceptionToError, unless a
        // TelsalinErrorException nearer the outside carries one of them as its en. Because that
        // exception stops the walk, a CUTSTACK wrapped inside it counts as a cutback only when its
        // en is 32774 or 32775.
        if (Module1.MapExceptionToError(e) == 32774 || Module1.MapExceptionToError(e) == 32775)
            return 1;
        else
            return 0;
    }

    /// If `e` is a TargetInvocationException with an inner exception, returns the inner exception
    internal static Exception GetInnerException(Exception e)
    {
        // Unwraps exactly one level. Any other exception, or a TargetInvocationException with no
        // inner exception, comes back unchanged.
        if (e.InnerException != null && TelsalinNet.Utils.IsTargetInvocationException(e))
            e = e.InnerException;
        return e;
    }

    /// <summary>
    /// The caller owns the unmanaged Unicode copy and must release it with FreeHGlobal, as
    /// StringToBuf does.
    /// </summary>
    internal static unsafe char* StringToHGlobal(String s)
    {
        return (Char*)Marshal.StringToHGlobalUni(s);
    }

    internal static unsafe void FreeHGlobal(char* gp)
    {
        Marshal.FreeHGlobal((IntPtr)gp);
    }

    /// <summary>
    /// Walks the BaseType chain up to object. A delegate type such as Action matches through
    /// MulticastDelegate, whose base is Delegate; typeof(Delegate) itself also returns 1.
    /// </summary>
    internal static int IsDelegate(Type t)
    {

        var td = typeof(Delegate);

        while (t != null)
        {

            if (t.Equals(td))
                return 1;

            t = t.BaseType;
        }

        return 0;
    }

    /// <summary>
    /// *flags is set to 1 on every path. The result is null when the handle holds no type or when
    /// the type has no public instance constructors; otherwise it is a handle to the
    /// ConstructorInfo array.
    /// </summary>
    internal static unsafe tagGCHANDLE* _GetConstructors(tagGCHANDLE* type, int* flags)
    {

        Type t = (Type)GetSavedObject(type);
        tagGCHANDLE* to_return = null;

        *flags = 1;
        if (t != null)
        {
            ConstructorInfo[] m = t.GetConstructors();

            if (m != null && m.Length != 0)
                to_return = SaveObject(m);
        }

        return to_return;
    }

    /// <summary>
    /// A saved type handle wins over the name lookup. Delegate types need a function as their first
    /// argument; other types use the constructor FindMatch picks. Errors are recorded on map when
    /// it is present and handed to the engine otherwise; either way the result is null.
    /// </summary>
    internal static unsafe tagGCHANDLE* _Load(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, tagGCHANDLE* type, LOCALP* args, ThreadMap* map)
    {

        Type t = null;
        ConstructorInfo[] ci = null;
        object val = null;
        object[] a = null;
        int loop_index;
        tagGCHANDLE* to_return = null;

        if (type != null)
            t = (Type)GetSavedObject(type);
        else
            t = _IsType(ac, name);

        if (t != null)
        {
            try
            {
                if (IsDelegate(t) != 0)
                {
                    // The first argument slot is read as a raw long and tested with _IsFunction;
                    // the delegate is built only when that test gives a non-null result.
                    if (_IsFunction(*(long*)args) != null)
                        val = CreateDelegate(sdyalog, t, args);
                    else
                        OutputStatusString(sdyalog, 0, "Delegate constructor requires []OR of a defined function", 2);
                }
                else
                {
                    // Load the type/object
                    ci = t.GetConstructors();
                    // When the index is negative, nothing is invoked and val stays null, so
                    // SaveObject is then called with null rather than an error being raised.
                    loop_index = FindMatch(sdyalog, ci, args, 1);

                    if (loop_index >= 0)
                    {
                        a = CoerceParameters(sdyalog, ci[loop_index], args);
                        val = ci[loop_index].Invoke(a);
                    }
                }

                to_return = SaveObject(val);

            }
            catch (Exception e1)
            {
                // Reflection invocation wraps constructor failures in TargetInvocationException;
                // unwrapping passes the constructor's own exception on.
                e1 = Module1.GetInnerException(e1);
    
                if (map != null)
                    SetRequestException(map, e1);
                else
                    ReturnException(sdyalog, e1);
            }
        }
        
        return to_return;
    }

    /// <summary>
    /// An explicit type handle takes precedence over the runtime type, so an object can be viewed
    /// through a base or interface type. The result is null when both arguments are null.
    /// </summary>
    internal static unsafe Type GetSavedType(object o, tagGCHANDLE* type)
    {
        Type t = null;
        if (type != null)
            t = (Type)GetSavedObject(type);
        else if (o != null)
            t = o.GetType();
        return t;
    }

    internal static unsafe void StringToBuf(string s, char* buf)
    {

        var p = Module1.StringToHGlobal(s);
        gstrcpy(buf, p);
        Module1.FreeHGlobal(p);
    }

    internal static bool ReturnsValue(MethodInfo method)
    {
        return method.ReturnType != typeof(void);
    }

    internal static bool IsValueReturningMethod(MethodBase mb)
    {
        bool to_return;
        if (mb is MethodInfo)
            to_return = Module1.ReturnsValue((MethodInfo)mb);
        else
            to_return = false;
        return to_return;
    }

    /// <summary>
    /// Decides whether a method's result stays a .NET object reference instead of being converted.
    /// Array results are kept as objects only when they come from a System.Array CreateInstance or
    /// from ByRef.ToStringVector. An interface return type is always kept, and *trslt then carries
    /// a handle to that interface type; in every other case *trslt stays null.
    /// </summary>
    internal static unsafe bool should_save_as_object(object result, MethodInfo method, tagGCHANDLE** trslt)
    {
        bool to_return = false;
        *trslt = null;
        if (TelsalinNet.Utils.ObjectIsArray(result))
        {
            if (method.Name.Equals("CreateInstance") && TelsalinNet.Utils.Type_IsSystemArray(method.ReflectedType))
                to_return = true;
            else if (method.Name.Equals("ToStringVector") && method.ReflectedType == typeof(Telsalin.ByRef))
                to_return = true;
            return to_return;
        }

        if (method.ReturnType.IsInterface)
        {

            to_return = true;
            *trslt = SaveObject(method.ReturnType);
        }
        return to_return;
    }

    /// <summary>
    /// Resolves the target from from_apl with GetMethodMatchMethod, then defers to the overload
    /// taking an explicit MethodBase.
    /// </summary>
    internal static unsafe int _InvokeMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
    {
        MethodBase mb = GetMethodMatchMethod(from_apl);
        return _InvokeMethodMatch(sdyalog, from_apl, mb);
    }

    /// <summary>
    /// Returns the name of the first member in a saved member array. A handle holding something
    /// that is not a MethodBase[] fails the cast, and an empty array fails the indexing; both are
    /// caught and give null.
    /// </summary>
    internal static unsafe String MethodName(tagGCHANDLE* methods)
    {
        try
        {
            var gc_ = GetSavedObject(methods);
            var ms = (MethodBase[])gc_;
            if (gc_ != null)
                return ((MemberInfo[])gc_)[0].Name;
        }
        catch (Exception e1)
        {
            // Ignore  - no debug output is generated.
        }
        return null;
    }

    /// <summary>
    /// Reads the first FieldInfo of the saved array from the saved object, which is null for static
    /// fields, and writes the converted value into the first argument slot.
    /// </summary>
    internal static unsafe int _GetField(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args, ThreadMap* map)
    {
        object val;
        object o = GetSavedObject(handle);

        try
        {
            FieldInfo[] fi = (FieldInfo[])GetSavedObject(method);
            var name = fi[0].Name;  // ignore
            val = fi[0].GetValue(o);
            *(long*)args = ObjectToPock(sdyalog, val);
            
        }
        catch (Exception e1)
        {
            e1 = Module1.GetInnerException(e1);
            
            if (map != null)
            {
                // A thread abort is handed to SyncAbortThread rather than recorded as an ordinary
                // request exception.
                if (TelsalinNet.Utils.IsThreadAbortException(e1))
                {
                    SyncAbortThread(map);
                }
                else
                {
                    SetRequestException(map, e1);
                }
            }
            else
            {
                // Only without a ThreadMap does the error code reach the caller; with a map the
                // error is recorded there and 0 is returned.
                return ReturnException(sdyalog, e1);
            }
        }

        return 0;
    }

    internal static unsafe int _SetField(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args, ThreadMap* map)
    {
        try
        {
            object o = GetSavedObject(handle);

            FieldInfo[] fi = (FieldInfo[])GetSavedObject(method);
            var name = fi[0].Name;  // ignore
            // The engine value is converted to the field's declared type before SetValue, so a
            // value that cannot be converted fails here and goes through the same error path.
            var value = PockToType(sdyalog, *(long*)args, -1, fi[0].FieldType);
            fi[0].SetValue(o, value);
        }
        catch (Exception e1)
        {
            e1 = Module1.GetInnerException(e1);
            if (map != null)
            {
                if (TelsalinNet.Utils.IsThreadAbortException(e1))
                {
                    SyncAbortThread(map);
                }
                else
                {
                    SetRequestException(map, e1);
                }
            }
            else
            {
                return ReturnException(sdyalog, e1);
            }
        }

        return 0;
    }

    /// <summary>
    /// Type.FilterName matches the name exactly and case-sensitively, unless the name ends in '*',
    /// which makes it a prefix match. Only methods are requested, so the as-casts below do not
    /// produce nulls.
    /// </summary>
    internal static MethodInfo[] FindMethods(Type t, BindingFlags binding, string name)
    {
        int loop_index;

        MemberInfo[] m = t.FindMembers(MemberTypes.Method, binding, Type.FilterName, name);

        // have to cast resulting array
        MethodInfo[] methods;
        var num_methods = m.Length;
        methods = new MethodInfo[num_methods];

        for (loop_index = 0; loop_index < m.Length; loop_index++)
        {
            methods[loop_index] = m[loop_index] as MethodInfo;
        }
        return methods;
    }

    /// <summary>
    /// Returns the public static and instance methods named which whose return type equals target
    /// exactly. The first pass counts them so the result array can be sized exactly. For example,
    /// three op_Explicit methods returning int, long and int with target int give a count of 2 and
    /// an array of two.
    /// </summary>
    internal static MethodInfo[] GetOperatorMethods(string which, Type t, Type target)
    {
        MethodInfo[] op = FindMethods(t, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, which);

        int loop_index;

        // first need to pres-can for correct size return type

        int numof_rettype = 0;
        loop_index = 0;

        if (0 < op.Length)
        {
            do
            {
                // Must use the same test as the fill pass below, or the array size and the number
                // of items written would disagree.
                if (op[loop_index].ReturnType.Equals(target))
                    numof_rettype += 1;
                loop_index += 1;
            }
            while (loop_index < op.Length);
        }


        // now create array

        var opr = new MethodInfo[numof_rettype];
        loop_index = 0;



        int i = 0;
        if (0 < op.Length)
        {
            do
            {
                // i advances only on a match, so opr is filled densely in declaration order.
                if (op[loop_index].ReturnType.Equals(target))
                {
                    opr[i] = op[loop_index];
                    i = i + 1;
                }
                loop_index = loop_index + 1;
            }
            while (loop_index < op.Length);
        }

        return opr;
    }

    /// <summary>
    /// Explicit conversions declared on t whose result type is target.
    /// </summary>
    internal static MethodInfo[] GetOpExplicits(Type t, Type target)
    {
        return Module1.GetOperatorMethods("op_Explicit", t, target);
    }

    internal static MethodInfo[] GetOpImplicits(Type t)
    {
        // Implicit conversions declared on t that produce t itself, meaning conversions into t.
        return Module1.GetOperatorMethods("op_Implicit", t, t);
    }

    /// <summary>
    /// Returns the count of public instance events with that name; a nonzero result means the name
    /// is an event.
    /// </summary>
    internal static unsafe int _IsEvent(Type t, char* name)
    {
        string s = new string(name);
        return t.FindMembers(MemberTypes.Event, BindingFlags.Instance | BindingFlags.Public, Type.FilterName, s).Length;
    }

    /// <summary>
    /// Removes members hidden by a same-signature member declared in a more derived type. Only
    /// members not declared on t itself are candidates. Example: t derives from B, which derives
    /// from A, and both A.Foo() and B.Foo() are present; A.Foo is not declared on t and B is a
    /// subclass of A, so A.Foo is nulled and i drops by one. The survivors are then copied, in
    /// their original order, into an array of exactly i items.
    /// </summary>
    internal static MemberInfo[] CheckBaseClasses(Type t, MemberInfo[] mInfo)
    {
        int loop_index;
        int find_loop_index;
        MemberInfo[] rslt;
        int num_of;
        int i;
        MemberInfo mi;
        MemberInfo mi2;

        num_of = mInfo.Length;
        i = num_of;
        loop_index = 0;

        if (0 < num_of)
        {
            do
            {
                mi2 = mInfo[loop_index];
                if (mi2 != null && !(mi2.DeclaringType).Equals(t))
                {
                    find_loop_index = 0;
                    if (0 < mInfo.Length)
                    {
                        do
                        {
                            if (loop_index != find_loop_index)
                            {
                                mi = mInfo[find_loop_index];
                                // Signatures are compared through MemberInfo.ToString text, so
                                // members are treated as the same only when their printed
                                // signatures are identical.
                                if (mi != null && mInfo[loop_index] != null && 0 == string.Compare(mInfo[loop_index].ToString(), mi.ToString()))
                                {
                                    if (mInfo[find_loop_index].DeclaringType.IsSubclassOf(mInfo[loop_index].DeclaringType))
                                    {
                                        mInfo[loop_index] = (MemberInfo)null;
                                        i += -1;
                                    }
                                }
                            }
                            find_loop_index = find_loop_index + 1;
                        }
                        while (find_loop_index < mInfo.Length);
                    }
                }
                loop_index = loop_index + 1;
            }
            while (loop_index < mInfo.Length);
        }

        // remove the nulls

        rslt = new MemberInfo[i];

        // num_of is reused here as the write position in rslt.
        num_of = 0;
        loop_index = 0;

        if (0 < mInfo.Length)
        {
            do
            {
                mi = mInfo[loop_index];
                if (mi != null)
                {
                    rslt[num_of] = mi;
                    num_of = num_of + 1;
                }

                loop_index = loop_index + 1;
            }
            while (loop_index < mInfo.Length);
        }

        return rslt;
    }

    /// <summary>
    /// Works in place by setting entries to null. It drops internal methods declared in an assembly
    /// other than t's, which non-public binding would otherwise return.
    /// </summary>
    internal static void CheckAssemblyAccess(Type t, MemberInfo[] info)
    {
        MethodInfo m;
        int loop_index = 0;

        if (0 < info.Length)
        {
            do
            {
                if (info[loop_index].MemberType == MemberTypes.Method)
                {
                    m = (MethodInfo)info[loop_index];
                    if (m.IsAssembly && !t.Assembly.Equals(m.DeclaringType.Assembly))
                        info[loop_index] = (MemberInfo)null;
                }
                loop_index = loop_index + 1;
            }
            while (loop_index < info.Length);
        }

    }


    /// <summary>
    /// Classifies name on t (or on o's type) and can hand back the matching members through *lst.
    /// Return codes: 3 for a method or an expanded indexed property, 2 for a property, 1 for a
    /// field, 10 for a nested type and 0 for nothing. *syn gains 32 for methods and fields, and 4
    /// when arguments are accepted. Any exception is swallowed, and the value reached so far is
    /// returned.
    /// </summary>
    internal static unsafe int _IsMember(Type t, object o, char* name, int* syn, tagGCHANDLE** lst, int flags)
    {
        // Bit 8 of flags adds instance members to the public static search. Bit 4 adds non-public
        // members, bit 1 maps methods to their base definition, and bit 2 stops indexed properties
        // expanding into their accessors.
        var xxflags = BindingFlags.Default;
        int to_return = 0;

        MemberInfo[] mbi;
        MemberInfo mbi_i;
        int num_of, loop_index;
        ParameterInfo[] pi_arr = null;

        PropertyInfo prop_info;
        MethodInfo method_info, set_method_info = null;
        string mb_name;
        Type nested_type = null;
        MemberInfo[] mbt = null;

        if ((lst != null))
            *lst = null;


        *syn = 0;

        try
        {


            mb_name = new string(name);

            // has to be always public for setting parameters via fields

            // will sometiems find protected/private things (overriden base?), but we need this to work with similar

            if ((flags & 8) == 0)
                xxflags = BindingFlags.Static | BindingFlags.Public;
            else
                xxflags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

            if ((flags & 4) != 0)
                xxflags = xxflags | BindingFlags.NonPublic;


            // With an instance, instance members are added. With only a type, FlattenHierarchy
            // lets inherited public static members be found as well.
            if (o != null)
                xxflags = xxflags | BindingFlags.Instance;
            else
                xxflags = xxflags | BindingFlags.FlattenHierarchy;

            // but also do not want inherited private members...
            mbi = t.FindMembers(MemberTypes.Field | MemberTypes.Property | MemberTypes.Method, xxflags, Type.FilterName, mb_name);

            if (o != null && t.IsInterface && mbi.Length == 0)
            {
                /* when t is an interface (like _Exception), and we have not found (eg) ToString(), go get the proper type
                   and look for members via that. I NEED THIS for CLR Exceptions! */

                t = o.GetType();
                mbi = t.FindMembers(MemberTypes.Field | MemberTypes.Property | MemberTypes.Method, xxflags, Type.FilterName, mb_name);
            }

            // Only a non-public search can return internal methods from other assemblies, so the
            // filtering is skipped otherwise.
            if ((xxflags & BindingFlags.NonPublic) != 0)
            {
                Module1.CheckAssemblyAccess(t, mbi);
            }

            num_of = mbi.Length;
            int j = 0;

            // num_of can grow inside the loop when an indexed property's setter is appended, so
            // the appended setter is itself visited later as a method.
            while (j < num_of)
            {
                mbi_i = mbi[j];
                if (mbi_i != null)
                {
                    if (mbi_i.MemberType == MemberTypes.Method)
                    {
                        method_info = (MethodInfo)mbi_i;


                        if ((flags & 1) != 0)
                        {
                            // GetBaseDefinition maps an override to the method first declared in a
                            // base class.
                            method_info = method_info.GetBaseDefinition();
                        }

                        pi_arr = method_info.GetParameters();




                        *syn |= 32;

                        // this hack to allow standard part & enabled constructor to make use of args
                        if (0 == string.Compare("BaseConstructor", mb_name))
                        {
                            *syn |= 4;
                        }
                        // A method with no parameters sets bit 4 only when it is named
                        // BaseConstructor.
                        if (0 != pi_arr.Length)
                        {
                            *syn |= 4;  // methods with args are syntax ok
                        }

                        to_return = 3;
                    }
                    else if (mbi_i.MemberType == MemberTypes.Property)
                    {
                        prop_info = (PropertyInfo)mbi_i;
                        pi_arr = prop_info.GetIndexParameters();

                        // Only indexed properties, meaning indexers, take arguments, so only they
                        // set bit 4.
                        if (pi_arr.Length != 0)
                        {
                            set_method_info = null;
                            *syn |= 4;

                            if ((flags & 2) == 0)
                            {
                                to_return = 3;
                                // The getter replaces the property in the list and the setter is
                                // appended after the current end. The list handed back then holds
                                // accessor methods rather than the PropertyInfo.
                                mbi[j] = prop_info.GetGetMethod(true);
                                set_method_info = prop_info.GetSetMethod(true);

                                if (set_method_info != (MethodInfo)null)
                                {
                                    // A new array one longer is needed because arrays are fixed
                                    // size; the old entries are copied across first.
                                    int num_of_loc = num_of + 1;
                                    mbt = new MemberInfo[num_of_loc];

                                    Array.Copy(mbi, mbt, num_of);
                                    mbt[num_of] = set_method_info;

                                    num_of = num_of_loc;
                                    mbi = mbt;
                                }

                            }
                        }

                        // A property never lowers an earlier 3.
                        if (to_return < 3)
                            to_return = 2;
                    }
                    else if (mbi_i.MemberType == MemberTypes.Field)
                    {
                        // A field lowers a 2 to 1. For example, a property followed by a field
                        // with the same name gives 1, while a method seen first keeps 3.
                        to_return = ((to_return >= 3) ? to_return : 1);
                        *syn |= 32;
                    }
                }

                j += 1;
            }


            // Member results take precedence over nested types; GetNestedType is only tried when
            // nothing else matched.
            if (to_return != 0)
            {
                if ((lst != null))
                    *lst = SaveObject(TypedMembers(mbi));
            }
            else
            {
                // check nested types if nothing else found
                nested_type = null;

                nested_type = t.GetNestedType(mb_name);

                // A missing nested type leaves the 0, and *lst then receives SaveObject of null.
                to_return = ((nested_type == (Type)null) ? to_return : 10);

                if ((lst != null))
                    *lst = SaveObject(nested_type);
            }

        }
        catch (Exception e1)
        {
            // ignore
        }

        return to_return;
    }

    /// <summary>
    /// Uses the property name that FindDefaultProperty reports for t. All errors are swallowed, and
    /// *lp is written only when the property is found and read successfully.
    /// </summary>
    internal static unsafe void _GetDefaultProperty(sTelsalinInterfaces* sdyalog, object o, Type t, LOCALP* lp)
    {
        PropertyInfo info;

        String s = TelsalinNet.Utils.FindDefaultProperty(t);

        try
        {


            if (s != (String)null)
            {
                info = t.GetProperty(s);
                if (info != (PropertyInfo)null)
                {
                    var val = info.GetValue(o);
                    *(long*)lp = ObjectToPock(sdyalog, val);
                }
            }

        }
        catch (Exception e1)
        {
            //ignore
        }


        return;
    }

    /// <summary>
    /// Unlike the getter, a failure here is unwrapped and passed to ReturnException, whose code is
    /// returned. A type with no default property, or whose named property is not found, returns 0
    /// without writing.
    /// </summary>
    internal static unsafe int _SetDefaultProperty(sTelsalinInterfaces* sdyalog, object o, Type t, LOCALP* lp)
    {
        PropertyInfo info;

        String s = TelsalinNet.Utils.FindDefaultProperty(t);

        try
        {

            if (s != (String)null)
            {
                info = t.GetProperty(s);
                if (info != (PropertyInfo)null)
                {
                    var val = PockToObject(sdyalog, *(long*)lp);
                    info.SetValue(o, val);
                }
            }
        }
        catch (Exception e1)
        {
            return ReturnException(sdyalog, GetInnerException(e1));
        }

        return 0;
    }

    /// <summary>
    /// With a name, a new AppDomain is created and the delegates wrapper is instantiated inside it.
    /// That wrapper provides the thunk value and is given the engine interface pointer, and the
    /// domain's handle goes to *idomain. With a null name, the current domain's
    /// AppDomainThunks.Thunks is used. The thunk object is returned as a long, or 0 when it was
    /// never obtained.
    /// </summary>
    internal static unsafe long _InitBridge(sTelsalinInterfaces* sdyalog, char* name, tagGCHANDLE** idomain)
    {

        object x, dtv, args;
        object[] p = null;
        Type[] tp = null;
        AppDomain d = null;
        System.Security.Policy.Evidence ev;
        Exception ep = null;

        dtv = null;

        try
        {
            if (name != (Char*)null)
            {
                ev = new System.Security.Policy.Evidence();
                ev.AddHost(new System.Security.Policy.Zone(System.Security.SecurityZone.MyComputer));

                // The domain is named from the caller's string and given MyComputer zone evidence.
                d = AppDomain.CreateDomain(new String(name), ev);
                Assembly a = Assembly.GetExecutingAssembly();
                x = d.CreateInstanceAndUnwrap(a.FullName, "ToTelsalinDelegatesWrapper");
                // This call must come before SetHostSTelsalin. If a later step throws, dtv is
                // still set and is returned, but *idomain is left unwritten.
                dtv = x.GetType().GetMethod("GetThunksAndStick").Invoke(x, TelsalinNet.Utils.EmptyObjectArray);

                tp = new Type[1];
                tp[0] = typeof(IntPtr);

                p = new object[1];
                p[0] = (IntPtr)sdyalog;

                // The parameter type array selects the SetHostSTelsalin overload taking IntPtr,
                // through which the engine pointer crosses the domain boundary.
                args = x.GetType().GetMethod("SetHostSTelsalin", tp).Invoke(x, p);

                *idomain = SaveObject(d);
            }
            else
            {
                dtv = AppDomainThunks.Thunks;
            }
        }
        catch (Exception e)
        {
            ep = e;
            _DisplayException(sdyalog, ep, 0);
        }

        long to_return;

        // Convert.ToInt64 requires the thunk object to be convertible to a 64-bit integer.
        if (dtv != (Object)null)
            to_return = Convert.ToInt64(dtv);
        else
            to_return = 0;

        return to_return;
    }

    /// <summary>
    /// Same as _InitBridge, but takes the engine pointer as a long and casts it back.
    /// </summary>
    internal static unsafe long InitBridge(long sdyalog, char* name, tagGCHANDLE** idomain)
    {
        return Module1._InitBridge((sTelsalinInterfaces*)sdyalog, name, idomain);
    }

    /// <summary>
    /// Both this and ExitApplication end the process at once with exit code n.
    /// </summary>
    internal static void _ExitApplication(int n)
    {
        System.Environment.Exit(n);
    }

    internal static void ExitApplication(int n)
    {
        System.Environment.Exit(n);
    }

    /// <summary>
    /// Returns 1 when the saved domain was unloaded. Returns 0 when the handle is null or the
    /// unload throws; the exception is discarded. Only when del is nonzero is the handle destroyed
    /// and the caller's pointer cleared, so with del 0 the handle stays in place after the unload.
    /// </summary>
    internal static unsafe int BinAppDomain(int* sdyalog, tagGCHANDLE** domain, int del)
    {
        int rslt = 0;

        if (*domain != null)
        {
            try
            {
                AppDomain.Unload((AppDomain)GetSavedObject(*domain));
                if (del != 0)
                {
                    DestroyHandle(*domain);
                    *domain = null;
                }
                rslt = 1;
            }
            catch (Exception e1)
            {
                String msg1 = e1.Message;
            }
        }
        return rslt;

    }

    /// <summary>
    /// -1 signals either a null handle or any failure while reading the Id.
    /// </summary>
    internal static unsafe int GetAppDomainID(int* sdyalog, tagGCHANDLE* domain)
    {
        int to_return = -1;
        if (domain != null)
        {
            try
            {
                to_return = ((AppDomain)GetSavedObject(domain)).Id;
            }
            catch (Exception e1)
            {
                // ignore
            }
        }

        return to_return;
    }

    internal static Type _IsType(AssemblyCache ac, string s)
    {
        return ac.GetType(s);
    }

    /// <summary>
    /// Returns null for a null cache handle, an empty name, or any exception raised by the lookup.
    /// </summary>
    internal static unsafe Type _IsType(tagGCHANDLE* ac, string s)
    {
        try
        {

            var o = GetSavedObject(ac);
            if (ac != null && s.Length != 0)
                return Module1._IsType((AssemblyCache)GetSavedObject(ac), s);

        }
        catch (Exception e1)
        {
            // ignore
        }
        return null;
    }

    internal static unsafe Type _IsType(AssemblyCache ac, char* cp)
    {
        string s = new string(cp);
        return Module1._IsType(ac, s);
    }

    internal static unsafe Type _IsType(tagGCHANDLE* ac, char* cp)
    {
        string s = new string(cp);
        return Module1._IsType(ac, s);
    }

    /// <summary>
    /// Prefers a parameterless ToString found on the viewing type, which can be a base or interface
    /// type given by handle, and invokes it on the object. When the type yields none, the object's
    /// own ToString is used. On failure, the unwrapped exception's message becomes the result
    /// string, so 0 is returned on every path.
    /// </summary>
    internal static unsafe int __ToString(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp)
    {
        string s;
        object o;
        MethodInfo miw = null;
        Exception ex = null;

        try
        {
            o = GetSavedObject(handle);
            Type t = Module1.GetSavedType(o, type);
            s = null;

            // EmptyTypeArray restricts the lookup to the parameterless overload.
            miw = t.GetMethod("ToString", TelsalinNet.Utils.EmptyTypeArray);

            if (miw != (MethodInfo)null)
                s = miw.Invoke(o, (Object[])null) as string;
            else
                s = o.ToString();

            *(long*)lp = StringToPock(sdyalog, s);

        }
        catch (Exception e)
        {
            ex = e;
            *(long*)lp = StringToPock(sdyalog, Module1.GetInnerException(ex).Message);
        }

        return 0;
    }

    internal static unsafe tagGCHANDLE* _CreateTelsalinException(int error, char* msg, char* stack, char* source, tagGCHANDLE* inner)
    {

        // The three strings are converted with AVToString, and the object saved under inner
        // becomes the new exception's InnerException.
        return SaveObject(new TelsalinNet.TelsalinException(error, AVToString(msg), AVToString(stack), AVToString(source), (Exception)GetSavedObject(inner)));
    }

    internal static unsafe tagGCHANDLE* _CreateException(LOCALP* lp)
    {
        return SaveObject(new Exception(PockToString(*(long*)lp)));
    }

    internal static void _BridgeStop()
    {

    }

    /// <summary>
    /// Dynamic assemblies have no file location and get null, so FindLoadedAssembly skips them.
    /// </summary>
    internal static string AssemblyCodeBase(Assembly ass)
    {
        string to_return = null;

        if (!ass.IsDynamic)
            to_return = ass.CodeBase;

        return to_return;
    }

    /// <summary>
    /// Matches by file name only, case-insensitively, against each assembly's code base. For
    /// example, a request for "lib\Foo.DLL" matches a loaded assembly whose code base ends in
    /// foo.dll. The first match in array order wins.
    /// </summary>
    internal static Assembly FindLoadedAssembly(Assembly[] all, string name)
    {
        int i;
        string c_base, f_name;
        string xname = Path.GetFileName(name);

        i = 0;
        if (0 < all.Length)
        {
            do
            {
                c_base = Module1.AssemblyCodeBase(all[i]);

                if (c_base != (string)null)
                {
                    f_name = Path.GetFileName(c_base);

                    if (0 == string.Compare(xname, f_name, true))

                        return all[i];
                }
                i = i + 1;
            }
            while (i < all.Length);
        }

        return (Assembly)null;
    }

    /// <summary>
    /// A missing file is reported through ep as a FileNotFoundException built here, without calling
    /// LoadFrom. Load errors also go to ep, and the result is null in both cases.
    /// </summary>
    internal static Assembly LoadSingleAssembly(string filename, ref Exception ep)
    {
        Assembly to_return = null;

        try
        {
            if (!File.Exists(filename))
            {

                string err = String.Format("Could not load file or assembly '{0}' or one of its dependencies. The system cannot find the file specified.", filename);
                ep = new System.IO.FileNotFoundException(err, filename);
            }
            else
            {
                to_return = Assembly.LoadFrom(filename);
            }
        }
        catch (Exception e1)
        {
            ep = e1;
        }

        return to_return;
    }

    internal static string ResolveAssemblyAlias(string Name)
    {
        return TelsalinNet.AssemblyAlias.ResolveAssemmblyAlias(Name);
    }

    /// <summary>
    /// Splits names on commas and builds an AssemblyCache whose array holds, in order: the saved
    /// assembly when ass is given, then the executing assembly, then one slot per name. Example:
    /// "a.dll,b.dll" with no ass gives i = 2 and three slots, with the executing assembly first. A
    /// name that fails to load leaves a null slot and status output, and does not stop the others.
    /// </summary>
    internal static unsafe tagGCHANDLE* _LoadAssemblies(sTelsalinInterfaces* sdyalog, tagGCHANDLE* domain, tagGCHANDLE* ass, char* names)
    {
        Assembly[] asmblies;
        ulong xtra;
        string aba, filename;
        int xtr;
        string name;
        int loop_index2;
        ulong i;
        Exception e2 = null;
        Exception e1 = null;

        var nms = new String(names);
        Assembly a, e;
        string[] sc;
        var sep = ",".ToCharArray();
        sc = nms.Split(sep);

        // i counts every slot except the executing assembly's, which is why the array below has i
        // + 1 slots.
        i = (ulong)sc.Length;
        if (ass != (tagGCHANDLE*)null)
            i = i + 1;

        if (i != 0)
        {
            // Because an extra slot is counted when ass is given, a comma-separated list always
            // fits. An empty names string still splits into one empty item.
            asmblies = new Assembly[(i + 1)];

            // The loaded-assembly snapshot is taken once, before this loop, so assemblies loaded
            // by earlier names are not seen by later lookups.
            var cas = System.AppDomain.CurrentDomain.GetAssemblies();

            xtra = 0;
            if (ass != (tagGCHANDLE*)null)
            {
                // The saved object is tried as an AssemblyBuilder first and then as a plain
                // Assembly; anything else leaves slot 0 null.
                var ol = GetSavedObject(ass);
                var p1 = ol as System.Reflection.Emit.AssemblyBuilder;
                asmblies[0] = p1;

                if ((Assembly)null == (Assembly)p1)
                    asmblies[0] = ol as Assembly;

                xtra = 1;
            }

            asmblies[xtra] = Assembly.GetExecutingAssembly();

            xtra = xtra + 1;

            foreach (string item in sc)
            {

                try
                {
                    var impossible1 = Path.GetFileName(item);
                    e2 = null;
                    e1 = null;
                    xtr = (int)xtra;

                    // An assembly already loaded with the same file name is reused, so it is not
                    // loaded again.
                    asmblies[xtr] = Module1.FindLoadedAssembly(cas, impossible1);

                    if (asmblies[xtr] == (Assembly)null)
                    {
                        aba = null;
                        // A name containing a backslash, or a rooted path, is loaded from that
                        // path as given. Otherwise the executable's folder is tried first, then
                        // the install folder.
                        if (-1 != item.IndexOf("\\") || Path.IsPathRooted(item))
                            asmblies[xtr] = Assembly.LoadFrom(item);
                        else
                        {
                            // e2 keeps the failure from the executable's folder and e1 the failure
                            // from the install folder, so both can be reported.
                            aba = ExeFilePath();
                            aba = aba + "\\";
                            aba = aba + item;

                            e = Module1.LoadSingleAssembly(aba, ref e2);
                            asmblies[xtr] = e;

                            if ((Assembly)null == e)
                            {



                                aba = TelsalinNet.Utils.NetInstallDir() + item;
                                asmblies[xtr] = Module1.LoadSingleAssembly(aba, ref e1);
                            }
                        }
                        // Both messages are printed only when they differ, so a file missing from
                        // both places is reported once per distinct message.
                        if (asmblies[xtr] == (Assembly)null)
                        {
                            OutputStatusString(sdyalog, 0, "Assembly load failed:", 2);
                            OutputStatusString(sdyalog, 0, e2.Message, 2);
                            if (0 != String.Compare(e2.Message, e1.Message))
                                OutputStatusString(sdyalog, 0, e1.Message, 2);

                        }

                    }
                }
                catch (Exception e3)
                {
                    // xtra equals xtr here, so the failing name's slot is cleared and the loop
                    // moves on.
                    asmblies[xtra] = (Assembly)null;
                    OutputStatusString(sdyalog, 0, e3.Message, 2);
                }

                xtra = xtra + 1;
            }



            return SaveObject(new AssemblyCache(asmblies));

        }



        return null;


    }

    /// <summary>
    /// Returns a handle to the base type of the viewing type; SaveObject is given null when there
    /// is no type or no base type.
    /// </summary>
    internal static unsafe tagGCHANDLE* _GetBaseImplementation(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type)
    {
        Type t = null,
        e = Module1.GetSavedType(GetSavedObject(handle), type);

        if (e != (Type)null)
        {
            t = e.BaseType;
        }

        return SaveObject(t);
    }

    /// <summary>
    /// Prints the exception chain outermost first, each level one step more indented. With debug
    /// set, a level's stack trace goes in brackets one step deeper still. For example, with debug
    /// on, the outer message is at 0, its stack at 1 and the inner message at 2; with debug off,
    /// they are at 0 and 1.
    /// </summary>
    internal static unsafe void _DisplayException(sTelsalinInterfaces* sdyalog, Exception e, int debug)
    {
        string s;
        int nest = 0;

        if (e != null)
        {
            do
            {
                s = e.GetType().ToString();

                string m;
                m = e.Message;

                if (m != null)
                {
                    s = s + ": ";
                    s = s + m;
                }

                OutputStatusString(sdyalog, nest, s, 2);
                if (debug != 0)
                {
                    m = e.StackTrace;
                    if (m != null)
                    {
                        nest += 1;
                        s = "(";
                        s = s + m;
                        s = s + ")";
                        OutputStatusString(sdyalog, nest, s, 2);
                    }
                }

                e = e.InnerException;
                nest += 1;

            }
            while (e != (Exception)null);
        }

        return;
    }

    /// <summary>
    /// Any failure, including a null handle or a cache that rejects the name, gives false.
    /// </summary>
    internal static unsafe bool _IsNamespace(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name)
    {
        string s;

        try
        {
            var o = GetSavedObject(ac);
            s = new string(name);

            if (o != null && s.Length != 0 && ((AssemblyCache)GetSavedObject(ac)).ContainsNamespace(s))
                return true;
        }
        catch (Exception e1)
        {
            // ignore
        }

        return false;
    }

    /// <summary>
    /// Searches assemblies in load order and returns the first match. The result is null if none
    /// match.
    /// </summary>
    internal static Type GetTypeFromCurrentDomain(String name)
    {
        AppDomain d;
        int loop_index;
        Assembly[] al;
        Type t = null;

        d = System.AppDomain.CurrentDomain;
        al = d.GetAssemblies();
        loop_index = 0;

        if (0 < al.Length)
        {
            do
            {
                t = al[loop_index].GetType(name);

                if (t != (Type)null)
                    break;

                loop_index = loop_index + 1;
            }
            while (loop_index < al.Length);
        }

        return t;


    }

    /// <summary>
    /// Returns the index of the first comma-separated name that Type.GetType resolves, which only
    /// searches the calling assembly and mscorlib unless the name is assembly-qualified. Failing
    /// that, it scans every module of every loaded assembly for a type whose full name starts with
    /// one of the names, and -1 means no match.
    /// </summary>
    internal static int _IsTypeOrNamespace(string list)
    {
        string[] aa;
        int loop_index2;
        int loop_index;
        int find_loop_index;
        Module[] m;
        string[] s;
        int i;
        Assembly[] a;
        int num_of;
        {
            var sep = ",".ToCharArray();
            aa = list.Split(sep);
        }

        i = 0;
        if (0 < aa.Length)
        {
            do
            {
                if ((Type)null != System.Type.GetType(aa[i]))
                    return i;
                i = i + 1;
            }
            while (i < aa.Length);
        }

        a = AppDomain.CurrentDomain.GetAssemblies();

        num_of = aa.Length;
        s = new string[num_of];

        loop_index2 = 0;
        if (0 < num_of)
        {
            do
            {
                // The trailing '*' makes FilterTypeName a prefix match, so "System.Text" matches
                // System.Text.StringBuilder and namespaces are found.
                s[loop_index2] = aa[loop_index2] + "*";
                loop_index2 = loop_index2 + 1;
            }
            while (loop_index2 < aa.Length);
        }

        loop_index = 0;
        if (0 < a.Length)
        {
            do
            {
                m = a[loop_index].GetModules();
                find_loop_index = 0;

                if (0 < m.Length)
                {
                    do
                    {
                        Module m_i;
                        m_i = m[find_loop_index];
                        loop_index2 = 0;
                        if (0 < s.Length)
                        {
                            do
                            {
                                System.Type[] xt;
                                // Modules are the outer loop, so the index returned belongs to the
                                // first name that matches in the earliest module, not necessarily
                                // the lowest-index name that matches anywhere.
                                xt = m_i.FindTypes(Module.FilterTypeName, s[loop_index2]);

                                if (0 != xt.Length)
                                    return loop_index2;
                                loop_index2 = loop_index2 + 1;
                            }
                            while (loop_index2 < s.Length);
                        }
                        find_loop_index = find_loop_index + 1;
                    }
                    while (find_loop_index < m.Length);
                }
                loop_index = loop_index + 1;
            }
            while (loop_index < a.Length);

        }

        return -1;
    }

    /// <summary>
    /// Forces a full garbage collection and always returns 1.
    /// </summary>
    internal static int _Compact()
    {
        GC.Collect();
        return 1;
    }

    /// <summary>
    /// Combines two saved values of the same enum type with bitwise OR. For example, 1 and 4 give
    /// 5, converted back to that enum and written to rslt, with a result of 1. Values of different
    /// types, non-enums or a null handle give 0 and leave rslt untouched.
    /// </summary>
    internal static unsafe int AddEnum(sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* rslt)
    {

        if (hl != null && hr != null)
        {
            Type l, r;
            object val1 = GetSavedObject(hl);
            object val2 = GetSavedObject(hr);
            l = val1.GetType();
            object v;
            int val;
            r = val2.GetType();

            if (l.Equals(r) && l.IsEnum)
            {

                val = Convert.ToInt32(val2) | Convert.ToInt32(val1);
                v = System.Enum.ToObject(l, val);

                *(long*)rslt = ObjectToPock(sdyalog, v);

                return 1;
            }
        }

        return 0;

    }

    internal static unsafe int RunBinaryOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* rslt, char* name, int fn)
    {
        int to_return = 0;
        try
        {
            var v = Module1.RunOperator(sdyalog, args, hl, hr, name, fn);

            if (null == v)
            {
                // 11 signals that RunOperator produced no value; rslt is not written in that case.
                to_return = 11;
            }
            else *(long*)rslt = ObjectToPock(sdyalog, v);
        }

        catch (Exception e1)
        {
            to_return = ReturnException(sdyalog, e1);
        }

        return to_return;
    }

    /// <summary>
    /// Unlike RunBinaryOperator, there is no null check, so the operator's result, null included,
    /// is written to rslt. Exceptions are passed to ReturnException without being unwrapped first.
    /// </summary>
    internal static unsafe int RunBoolOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* rslt, char* name, int fn)
    {
        int to_return = 0;
        try
        {
            var v = Module1.RunOperator(sdyalog, args, hl, hr, name, fn);
            *(long*)rslt = ObjectToPock(sdyalog, v);
        }

        catch (Exception e)
        {
            to_return = ReturnException(sdyalog, e);
        }

        return to_return;
    }

    /// <summary>
    /// Any nonzero code is turned into a TelsalinHadSyserrorException for the caller to handle.
    /// </summary>
    internal static void CheckSyserror(int Syserror)
    {
        if (Syserror != 0)
            throw new TelsalinHadSyserrorException();
    }

}
