/*
 * Scores how well an interpreter value in a Pocket fits a .NET parameter type, selects and lists
 * overloads and constructors by reflection, converts pocket data to strings and arrays, and adds,
 * checks and calls event handlers through saved GC handles. Each cost function takes the pocket,
 * the target Type and its TypeCode and returns an integer: an exact target type earns 200 or 210,
 * and 0 means that function finds no fit. The reflective call and event helpers fetch objects with
 * GetSavedObject and hand results back with SaveObject. The TypeBuilder helpers fix the attribute
 * sets used for emitted methods and constructors.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Data;
using System.Data.Common;
using Telsalin;

internal partial class Module1 {
    /// <summary>
    /// Defines a protected (Family), virtual, hide-by-signature method on the builder with the
    /// given return and parameter types.
    /// </summary>
    internal static MethodBuilder TypeBuilder_DefineFamilyMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes) {
        return _TypeBuilder.DefineMethod(name, MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
    }

    /// <summary>
    /// Same as the Family helper, but the method is private and still virtual and
    /// hide-by-signature.
    /// </summary>
    internal static MethodBuilder TypeBuilder_DefinePrivateMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes) {
        return _TypeBuilder.DefineMethod(name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
    }

    /// <summary>
    /// Only Static is set, so the access bits stay zero (PrivateScope) and HideBySig is not
    /// applied.
    /// </summary>
    internal static MethodBuilder TypeBuilder_DefineStaticMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes) {
        return _TypeBuilder.DefineMethod(name, MethodAttributes.Static, Result, ArgTypes);
    }

    /// <summary>
    /// Public constructor with the standard calling convention. It adds no body; the caller must
    /// emit IL for it through the returned builder.
    /// </summary>
    internal static ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder _TypeBuilder, Type[] ArgTypes) {
        return _TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ArgTypes);
    }

    /// <summary>
    /// The score is whatever IsDelegate returns for the target type. The pocket and type code are
    /// not read.
    /// </summary>
    internal unsafe static int DelegateCoercionCost(Pocket* P, Type t, TypeCode tcode) {
        return IsDelegate(t);
    }

    /// <summary>
    /// Throws OverflowException on every call, whatever its arguments, so the int return type never
    /// yields a value.
    /// </summary>
    internal unsafe static int overflow(Pocket* p, Int32 el, Type t) {
        throw new System.OverflowException();
    }

    /// <summary>
    /// Scores a boolean value against a target type. An exact Boolean scores 200, an enum 75, and
    /// the listed numeric types 50. Char, String, Int64, UInt64 and anything else score 0.
    /// </summary>
    internal unsafe static int BoolCoercionCost(Pocket* p, Type t, TypeCode tcode) {
        if (tcode == TypeCode.Boolean) {
            return 200;
        }
        // The enum test runs before the switch, so an enum target always scores 75 and never
        // reaches the numeric cases, even when tcode names an integer type.
        if (t.IsEnum) {
            return 75;
        }
        switch (tcode) {
            case TypeCode.Int16:
            case TypeCode.Byte:
            case TypeCode.SByte:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal: {
                    return 50;
                }

            default: {
                    return 0;
                }
        }
    }

    /// <summary>
    /// Scores a small signed integer value. SByte scores 200 and Byte 150. Then come the wider
    /// integer types and object at 100, enum at 75, and floating, Boolean and Decimal at 50. Int64,
    /// UInt64 and others score 0.
    /// </summary>
    internal unsafe static int SintCoercionCost(Pocket* p, Type t, TypeCode tcode) {
        if (tcode == TypeCode.SByte) {
            return 200;
        }
        // Byte ranks just under SByte without any range test on the pocket, unlike the Byte case
        // in IntgCoercionCost.
        if (tcode == TypeCode.Byte) {
            return 150;
        }
        // This check comes after SByte and Byte, so an enum target whose tcode is SByte or Byte
        // gets 200 or 150, not 75.
        if (t.IsEnum) {
            return 75;
        }
        switch (tcode) {
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Boolean:
                case TypeCode.Decimal: {
                        return 50;
                    }

                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32: {
                        return 100;
                    }

                default: {
                        // Only exactly System.Object earns 100 here. A derived class or an
                        // interface type scores 0.
                        return (t.Equals(typeof(object)) ? 100 : 0);
                    }
        }
    }

    /// <summary>
    /// Scores a 16-bit integer value. Int16 scores 200, enum 75, and floating, Boolean and Decimal
    /// 50. Byte scores 150 only when the pocket's values are in byte range. UInt16, Int32, UInt32
    /// and object score 100, and everything else 0. SByte falls to the default and scores 0.
    /// </summary>
    internal unsafe static int IntgCoercionCost(Pocket* p, Type t, TypeCode tcode) {
        if (tcode == TypeCode.Int16) {
            return 200;
        }
        if (t.IsEnum) {
            return 75;
        }
        switch (tcode) {
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Boolean:
            case TypeCode.Decimal: {
                    return 50;
                }
        }
        // Byte is the only target whose score depends on the data. IsByteRange inspects the
        // pocket, and a result of 0 rules Byte out entirely rather than lowering its score.
        if (tcode == TypeCode.Byte) {
            return ((IsByteRange(p) == 0) ? 0 : 150);
        }
        switch (tcode) {
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32: {
                        return 100;
                    }

                default: {
                        return (t.Equals(typeof(object)) ? 100 : 0);
                    }
        }
    }

    /// <summary>
    /// Scores a 32-bit integer value. Int32 scores 200, UInt32 and object 100, enum 75, and
    /// floating, Boolean and Decimal 50. Any other target scores 0.
    /// </summary>
    internal unsafe static int LongCoercionCost(Pocket* p, Type t, TypeCode tcode) {
        // Enum comes first here, unlike the other integer scorers, so an enum target scores 75
        // even when tcode is Int32.
        if (t.IsEnum) {
            return 75;
        }
        if (tcode == TypeCode.Int32) {
            return 200;
        }
        switch (tcode) {
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Boolean:
            case TypeCode.Decimal: {
                    return 50;
                }

            case TypeCode.UInt32: {
                    return 100;
                }

            default: {
                    return (t.Equals(typeof(object)) ? 100 : 0);
                }
        }
    }

    /// <summary>
    /// Scores a floating value. Double scores 210 and Decimal 185. Single scores 60, a lower score
    /// than Decimal. Integer, enum and object targets all score 0.
    /// </summary>
    internal unsafe static int DoubCoercionCost(Pocket* p, Type t, TypeCode tcode) {
        if (tcode == TypeCode.Double) {
            return 210;
        }
        if (tcode == TypeCode.Decimal) {
            return 185;
        }
        return ((tcode == TypeCode.Single) ? 60 : 0);
    }

    /// <summary>
    /// Scores a decimal value. Decimal scores 210, Double and Single each score 60, and the
    /// Telsalin.Dec128 type also scores 210, so it ties with Decimal.
    /// </summary>
    internal unsafe static int DecfCoercionCost(Pocket* p, Type t, TypeCode tcode) {
        if (tcode == TypeCode.Decimal) {
            return 210;
        }
        if (tcode == TypeCode.Double) {
            return 60;
        }
        if (tcode == TypeCode.Single) {
            return 60;
        }
        // Dec128 is matched by type identity, because its TypeCode is not one of the checks above.
        return ((t == typeof(Telsalin.Dec128)) ? 210 : 0);
    }

    /// <summary>
    /// Scores an object-reference pocket by first converting it with NSRtoObject and then testing,
    /// in order: by-reference or array target, null value, instance match, CanCoerce, and
    /// enum-to-Int32. The first test that applies decides the score.
    /// </summary>
    internal unsafe static int PntrCoercionCost(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
        object o = NSRtoObject(sdyalog, p);
        // For a by-ref or array parameter, a value that ByRef.Convert accepts scores 200 at once.
        // A value that Convert rejects falls through to the later tests.
        if ((t.IsByRef || TelsalinNet.Utils.Type_IsArray(t))) {
            Telsalin.ByRef b = Telsalin.ByRef.Convert(o);
            if ((null != b)) {
                object v = b.Value;
                return 200;
            }
        }
        // A null value scores 200 against a target whose tcode is Object and 50 against any other
        // reference type. A value-type target gets neither score: IsInstanceOfType(null) is false,
        // so null then depends on CanCoerce.
        if ((null == o)) {
            if ((tcode == TypeCode.Object)) {
                return 200;
            }
            if ((!t.IsValueType)) {
                return 50;
            }
        }
        // An instance match scores 200, but System.Object itself scores only 4. For example, a
        // string value scores 200 against String and 4 against object.
        if (t.IsInstanceOfType(o)) {
            return (t.Equals(TelsalinNet.Utils.typeof_Object()) ? 4 : 200);
        }
        // A value that is no instance of t but that CanCoerce accepts scores only 2. Because this
        // runs first, an enum value that CanCoerce accepts scores 2, not the 75 below.
        if ((0 != CanCoerce(sdyalog, p, t, tcode))) {
            return 2;
        }
        // An enum value passed to a non-enum Int32 parameter scores 75, the same score an enum
        // target gets from the numeric scorers.
        if ((!t.IsEnum && (TypeCode.Int32 == tcode)) 
                    && ((null != o) && o.GetType().IsEnum)) {
            return 75;
        }
        return 0;
    }

    /// <summary>
    /// Types that none of the specialised scorers handle are scored by CallCanCoerce, and its
    /// result is returned unchanged.
    /// </summary>
    internal unsafe static int DefaultCoercionCost(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) {
        return CallCanCoerce(sdyalog, p, t, tcode);
    }

    /// <summary>
    /// Returns the index of an overload whose parameters are exactly those of info[match] plus one
    /// trailing TelsalinInterpreter parameter. When there is no such overload it returns match
    /// unchanged, so callers always get a valid index.
    /// </summary>
    internal static int FindConstructorMatch(MethodBase[] info, int match) {
        int i;
        int j;
        // p1 is read once. Every candidate in info, including match itself, is compared against
        // it. Match itself can never qualify, because it lacks the extra parameter. The first
        // qualifying index in array order wins.
        ParameterInfo[] p1 = info[match].GetParameters();
        for (j = 0; (j < info.Length); j++) {
            ParameterInfo[] p2 = info[j].GetParameters();
            int ln = p1.Length;
            if ((p2.Length == (ln + 1))) {
                // one extra arg, of type TelsalinInterpreter
                for (i = 0; (i < ln); i++) {
                    // A break leaves i below ln, so the check after the loop accepts only a full
                    // prefix match. For example, (int, string) pairs with (int, string,
                    // TelsalinInterpreter) but not with (int, object, TelsalinInterpreter).
                    if ((p1[i].ParameterType != p2[i].ParameterType)) {
                        break;
                    }
                }
                // p2[i] is in range only because i equals ln here and p2 has ln + 1 entries. The
                // && order makes the prefix check guard the index.
                if (((i == p1.Length) 
                            && p2[i].ParameterType.Equals(typeof(Telsalin.TelsalinInterpreter)))) {
                    return j;
                }
            }
        }
        return match;
    }

    /// <summary>
    /// Passes ctors as 0 to the full overload and keeps the caller's types and casts arrays.
    /// </summary>
    internal unsafe static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, Type[] types, Type[] casts, int verbose) {
        return FindMatch(sdyalog, info, Args, types, casts, verbose, 0);
    }

    /// <summary>
    /// Passes null for both types and casts and 0 for ctors.
    /// </summary>
    internal unsafe static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, int verbose) {
        return FindMatch(sdyalog, info, Args, null, null, verbose, 0);
    }

    /// <summary>
    /// Like the shorter overload, but forwards the caller's ctors value.
    /// </summary>
    internal unsafe static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, int verbose, int ctors) {
        return FindMatch(sdyalog, info, Args, null, null, verbose, ctors);
    }

    /// <summary>
    /// Returns the parameter types in declaration order. An empty parameter list gives an empty
    /// array, not null.
    /// </summary>
    internal static Type[] GetParameterTypes(ParameterInfo[] @params) {
        int i;
        Type[] Result;
        int l2;
        l2 = @params.Length;
        Result = new Type[l2];
        for (i = 0; (i < @params.Length); i++) {
            Result[i] = @params[i].ParameterType;
        }
        return Result;
    }

    /// <summary>
    /// Calls the fuller overload with null in its second argument; that overload does the coercion.
    /// </summary>
    internal unsafe static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, MethodBase method, LOCALP* Args) {
        return CoerceParameters(sdyalog, method, null, Args);
    }

    /// <summary>
    /// Writes each argument back into the ByRef at the same index. A null byrefs array or a null
    /// slot is skipped. Args must be at least as long as byrefs, or the indexing throws.
    /// </summary>
    internal static void FillByRefs(ByRef[] byrefs, object[] Args) {
        if ((null != byrefs)) {
            for (int i = 0; (i < byrefs.Length); i++) {
                ByRef br = byrefs[i];
                if ((null != br)) {
                    br.Value = Args[i];
                }
            }
        }
    }

    /// <summary>
    /// Returns the instance constructors that are public or protected, in the order reflection
    /// lists them. Two passes are made, one to count and one to fill, so the result array has
    /// exactly the right length.
    /// </summary>
    internal static ConstructorInfo[] find_ctors(Type t) {
        int i;
        int j;
        ConstructorInfo[] all = t.GetConstructors((BindingFlags.Instance | (BindingFlags.Public | BindingFlags.NonPublic)));
        int np = 0;
        for (i = 0; (i < all.Length); i++) {
            // IsFamily is true only for plain protected access. Private, internal, protected
            // internal and private protected constructors are all left out.
            if ((all[i].IsFamily || all[i].IsPublic)) {
                np++;
            }
        }
        ConstructorInfo[] Result = new ConstructorInfo[np];
        j = 0;
        for (i = 0; (i < all.Length); i++) {
            if ((all[i].IsFamily || all[i].IsPublic)) {
                Result[j] = all[i];
                j++;
            }
        }
        return Result;
    }

    internal static void _RemoveAllEvents(object o, Hashtable d) {
        IDictionaryEnumerator id = d.GetEnumerator();
        // The table maps event names (keys) to delegates (values). An empty table removes nothing,
        // and the table itself is left unchanged.
        if (id.MoveNext()) {
            do {
                // For each entry, the handler is removed from the first public instance event of
                // that name on the runtime type of o. If no such event exists, the [0] lookup
                // throws IndexOutOfRangeException.
                string s;
                Delegate eh;
                s = (id.Key as string);
                eh = (id.Value as Delegate);
                ((EventInfo)(o.GetType().FindMembers(MemberTypes.Event, (BindingFlags.Instance | BindingFlags.Public), System.Type.FilterName, s))[0]).RemoveEventHandler(o, eh);
            } while (id.MoveNext());
        }
    }

    /// <summary>
    /// Returns 1 if the saved events table holds a non-null delegate under the given event name,
    /// and 0 otherwise. 0 also covers the case where the saved object is not a Hashtable.
    /// </summary>
    internal unsafe static int _GetEventHandler(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, char* name) {
        object o = GetSavedObject(handle);
        Hashtable d;
        d = (GetSavedObject(events) as Hashtable);
        if ((d != null)) {
            IDictionaryEnumerator id = d.GetEnumerator();
            if (id.MoveNext()) {
                do {
                    // name is a null-terminated UTF-16 buffer. new string(char*) reads it up to
                    // the first zero character, and the result is then compared against each key
                    // with ordinal string equality.
                    string s = (id.Key as string);
                    Delegate eh = (id.Value as Delegate);
                    // 1 when a handler is attached to the named event.
                    if (null != eh && s == new string(name)) {
                        return 1;
                    }
                } while (id.MoveNext());
            }
        }
        return 0;
    }

    /// <summary>
    /// Invokes a saved MethodInfo on the saved target with the saved argument array. It stores a
    /// handle to the result in *irslt and returns 0. On failure it returns the code from
    /// ReturnException.
    /// </summary>
    internal unsafe static int CallEvent(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* iargs, tagGCHANDLE* imethod, tagGCHANDLE** irslt) {
        Exception ex;
        try {
            object[] args;
            object obj;
            // A cast fails if a handle holds the wrong type: for example, if imethod does not hold
            // a MethodInfo or iargs does not hold an object[]. That failure is caught below like a
            // failure of the call itself.
            MethodInfo meth = ((MethodInfo)(GetSavedObject(imethod)));
            obj = GetSavedObject(handle);
            args = ((object[])(GetSavedObject(iargs)));
            *((long*)(irslt)) = (long)SaveObject(meth.Invoke(obj, args));
            // Once the result handle is written, the method and argument handles are destroyed.
            // The target handle is left to the caller.
            DestroyHandle(imethod);
            DestroyHandle(iargs);
        } catch (Exception e) {
            ex = GetInnerException(e);
            if (TelsalinNet.Utils.IsThreadAbortException(ex)) {
                string msg;
                msg = ex.Message;
            }
            // The exception passed on is the original e, not the inner exception found above.
            return ReturnException(sdyalog, e);
        }
        return 0;
    }

    /// <summary>
    /// def is returned when Exists reports no nth item, so a missing item never reaches nthint_val.
    /// </summary>
    internal unsafe static int nthint(Pocket* p, ulong n, int def) {
        return (Exists(p, n) ? nthint_val(p, n) : def);
    }

    /// <summary>
    /// Walks the BaseType chain and returns 1 if it reaches System.Object. For example, int goes to
    /// ValueType and then to Object, giving 1. An interface has a null BaseType, and null input is
    /// also allowed; both give 0.
    /// </summary>
    internal static int IsObjectType(Type t) {
        Type ot = typeof(object);
        if ((t != null)) {
            do {
                if (t.Equals(ot)) {
                    return 1;
                }
                t = t.BaseType;
            } while ((t != null));
        }
        return 0;
    }

    /// <summary>
    /// Builds an empty array of element type et with the same rank, lengths and lower bounds as
    /// old.
    /// </summary>
    internal static Array CreateArrayCopy(Array old, Type et) {
        int i;
        int rk = old.Rank;
        int[] Result = new int[rk];
        int[] lbs = new int[rk];
        for (i = 0; (i < rk); i++) {
            lbs[i] = old.GetLowerBound(i);
        }
        for (i = 0; (i < rk); i++) {
            // lb is 1 minus the lower bound, so ub becomes the dimension's length. For example,
            // bounds 0..4 give 1 and 5, so the length is 5. Bounds 1..3 give 0 and 3, so the
            // length is 3. An empty dimension gives 0.
            int lb = (1 - lbs[i]);
            int ub = (old.GetUpperBound(i) + lb);
            Result[i] = ub;
        }
        return Array.CreateInstance(et, Result, lbs);
    }

    /// <summary>
    /// Copies old into a new array of element type et. Each element is converted with
    /// Convert.ChangeType, which throws when a value cannot become et.
    /// </summary>
    internal static Array CopyArray(Array old, Type et) {
        int j, l, Rank;
        int[] x;
        Array Result = CreateArrayCopy(old, et);
        int len = old.Length;
        Rank = old.Rank;
        int[] ubs = new int[Rank];
        x = new int[Rank];
        
        // ubs holds each dimension's length, computed the same way as in CreateArrayCopy.
        for (int i = 0; (i < Rank); i++) {
            int lb;
            int ub;
            lb = (1 - old.GetLowerBound(i));
            ub = (old.GetUpperBound(i) + lb);
            ubs[i] = ub;
        }
        for (int i = 0; (i < Rank); i++) {
            x[i] = 0;
        }
        // x works as an odometer over the index space: the last dimension steps fastest. For a 2×3
        // array the order is (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
        for (int i = 0, b = (len - 1); (i < len); i++) {
            object o;
            o = old.GetValue(x);
            o = System.Convert.ChangeType(o, et);
            Result.SetValue(o, x);
            // No step is taken after the last element. This keeps x[0] below ubs[0], so the carry
            // loop never has to carry out of the first dimension.
            if ((i < b)) {
                j = (Rank - 1);
                x[j] = (x[j] + 1);
                // The carry runs from the last dimension to the first in one pass. A dimension
                // that reaches its length resets to 0 and adds one to the dimension before it,
                // which that same pass checks next.
                for (l = (Rank - 1); (0 <= l); l = (l - 1)) {
                    if ((x[l] >= ubs[l])) {
                        x[(l - 1)] = (x[(l - 1)] + 1);
                        x[l] = 0;
                    }
                }
            }
        }
        return Result;
    }

    /// <summary>
    /// Returns null unless t is an array type. For an array target, it builds the array with
    /// CreateSimpleArray and fills it from the pocket with APLPNTRFillArrayint.
    /// </summary>
    internal unsafe static object APLPNTRToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        Array Result = null;
        if (t.IsArray) {
            Array a = CreateSimpleArray(p, t);
            Result = a;
            APLPNTRFillArrayint(sdyalog, p, t, a);
        }
        return Result;
    }

    /// <summary>
    /// Reads the pocket as one string. If t is an array type, the string is wrapped in a
    /// one-element string[], so a string[] parameter receives a single-element array.
    /// </summary>
    internal unsafe static object APLCHARToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        object Result;
        string s = PockToString(p);
        Result = s;
        if (t.IsArray) {
            string[] strarr = new string[1];
            strarr[0] = s;
            Result = strarr;
        }
        return Result;
    }

    /// <summary>
    /// This and the other character-width variants below return exactly what APLCHARToString
    /// returns, because PockToString reads the pocket in every case.
    /// </summary>
    internal unsafe static object APLNCHARToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return APLCHARToString(sdyalog, p, el, t);
    }

    internal unsafe static object APLWCHAR8ToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return APLCHARToString(sdyalog, p, el, t);
    }

    internal unsafe static object APLWCHAR16ToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return APLCHARToString(sdyalog, p, el, t);
    }

    internal unsafe static object APLWCHAR32ToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return APLCHARToString(sdyalog, p, el, t);
    }

    /// <summary>
    /// Reference pockets go through APLPNTRToObject both here and for enum targets below, so no
    /// conversion specific to strings or enums happens here.
    /// </summary>
    internal unsafe static object APLPNTRToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return APLPNTRToObject(sdyalog, p, el, t);
    }

    internal unsafe static object APLPNTRToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return APLPNTRToObject(sdyalog, p, el, t);
    }

    internal unsafe static object APLNCHARToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLNCHARToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR8ToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR16ToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLWCHAR32ToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLBOOLToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLBOOLToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLBOOLToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLSINTToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLSINTToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLINTGToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLINTGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLINTGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLLONGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLLONGToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLLONGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLLONGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLLONGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLLONGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDOUBToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLDECFToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }

    internal unsafe static object APLPNTRToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
        return null;
    }
}
