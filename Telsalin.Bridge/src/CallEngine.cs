using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Telsalin;
using Telsalin.Interop;

/// <summary>
/// The fields of strExecuteMethodArgs: a call from APL to a .NET method, constructor or property
/// (stubs/TelsalinEngine/README.md).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct ExecuteMethodFields
{
	public tagGCHANDLE* handle;
	public tagGCHANDLE* type;
	/// <summary>
	/// The candidates: the MemberInfo[] that IsMember gave.
	/// </summary>
	public tagGCHANDLE* methods;
	public LOCALP* args;
	public LOCALP* result;
	public ThreadMap* map;
	/// <summary>
	/// Type[] of explicit casts for the arguments, or null.
	/// </summary>
	public tagGCHANDLE* casts;
	/// <summary>
	/// 1: list the candidates on the session when none fits.
	/// </summary>
	public int verbose;

	internal static ExecuteMethodFields* Of(strExecuteMethodArgs* args) { return (ExecuteMethodFields*)args; }
}

/// <summary>
/// The fields of tagNET_FROM_APL: overload choice with explicit parameter types or casts; the
/// chosen member and its index come back in it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct NetFromAplFields
{
	public tagGCHANDLE* handle;
	public tagGCHANDLE* type;
	public tagGCHANDLE* methods;
	public LOCALP* args;
	public LOCALP* result;
	/// <summary>
	/// Type[] the parameters must be exactly, or null.
	/// </summary>
	public tagGCHANDLE* types;
	public tagGCHANDLE* casts;
	/// <summary>
	/// Out: the chosen MethodBase.
	/// </summary>
	public tagGCHANDLE* chosen;
	public ThreadMap* map;
	/// <summary>
	/// Out: its index among the candidates, -1 when none fits.
	/// </summary>
	public int match;
	public int verbose;

	internal static NetFromAplFields* Of(tagNET_FROM_APL* p) { return (NetFromAplFields*)p; }
}

internal partial class Module1
{
	/// <summary>
	/// The argument pockets for a call with n parameters: none for n = 0; the whole value for one
	/// parameter; otherwise the items of a vector of n items. Null when the value does not
	/// supply n arguments. Each entry is (pocket, element): element -1 for a whole pocket.
	/// </summary>
	static unsafe KeyValuePair<long, int>[] SplitArguments(LOCALP* Args, int n)
	{
		Pocket* p = null == Args ? null : *(Pocket**)Args;
		if (0 == n)
			return (null == p || 0 == PockCount(p) && PockKind(p) == POCKTYPES.TYPESIMPLE && PockRank(p) > 0) ? new KeyValuePair<long, int>[0] : null;
		if (null == p)
			return null;
		if (1 == n)
			return new KeyValuePair<long, int>[] { new KeyValuePair<long, int>((long)p, -1) };
		if (PockKind(p) != POCKTYPES.TYPESIMPLE || 1 != PockRank(p) || PockCount(p) != n)
			return null;
		KeyValuePair<long, int>[] r = new KeyValuePair<long, int>[n];
		for (int i = 0; i < n; i++)
			r[i] = PockElType(p) == ELTYPES.APLPNTR ? new KeyValuePair<long, int>((long)ElementPocket(p, i), -1) : new KeyValuePair<long, int>((long)p, i);
		return r;
	}

	/// <summary>
	/// How well an argument fits a parameter type (0: it does not), by the argument's element type.
	/// </summary>
	static unsafe int CoercionCost(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		// A ByRef wrapper is scored against the by-reference parameter itself.
		int byref = t.IsByRef && PockKind(p) == POCKTYPES.internalTYPEXTRNID ? PntrCoercionCost(sdyalog, p, t, TypeCode.Object) : 0;
		if (t.IsByRef)
			t = t.GetElementType();
		TypeCode tcode = Type.GetTypeCode(t);
		if (PockKind(p) == POCKTYPES.internalTYPEFPTR)
			return DelegateCoercionCost(p, t, tcode);
		if (PockKind(p) == POCKTYPES.internalTYPEXTRNID)
			return Math.Max(byref, PntrCoercionCost(sdyalog, p, t, tcode));
		int cost;
		// Numbers for an array parameter are scored against its element type.
		Type et = t.IsArray && -1 == el && PockRank(p) > 0 ? t.GetElementType() : t;
		TypeCode ecode = Type.GetTypeCode(et);
		switch (PockElType(p))
		{
			case ELTYPES.APLBOOL: cost = BoolCoercionCost(p, et, ecode); break;
			case ELTYPES.APLSINT: cost = SintCoercionCost(p, et, ecode); break;
			case ELTYPES.APLINTG: cost = IntgCoercionCost(p, et, ecode); break;
			case ELTYPES.APLLONG: cost = LongCoercionCost(p, et, ecode); break;
			case ELTYPES.APLDOUB: cost = DoubCoercionCost(p, et, ecode); break;
			case ELTYPES.APLDECF_BID: cost = DecfCoercionCost(p, et, ecode); break;
			case ELTYPES.APLPNTR: cost = PntrCoercionCost(sdyalog, p, t, tcode); break;
			default: cost = DefaultCoercionCost(sdyalog, p, t, tcode); break;
		}
		// A whole array passed to one parameter must convert as a whole.
		if (0 != cost && -1 == el && (PockRank(p) > 0 || t.IsArray) && PockElType(p) != ELTYPES.APLPNTR)
			cost = 0 != CanCoerce(sdyalog, p, t, tcode) ? cost : 0;
		return cost;
	}

	/// <summary>
	/// Chooses the overload that the arguments fit best: every parameter must accept its argument,
	/// and the highest total cost wins (the first on a tie). types, when given, picks the overload
	/// with exactly those parameter types; casts[i], when given, is the type argument i is taken
	/// as. With ctors set, a constructor twin that also takes the TelsalinInterpreter is preferred.
	/// Returns the index, or -1.
	/// </summary>
	internal unsafe static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, Type[] types, Type[] casts, int verbose, int ctors)
	{
		int best = -1, bestCost = -1;
		for (int m = 0; m < info.Length; m++)
		{
			if (null == info[m])
				continue;
			ParameterInfo[] ps = info[m].GetParameters();
			if (null != types)
			{
				if (ps.Length == types.Length && Array.TrueForAll(ps, pi => pi.ParameterType == types[pi.Position]))
					return 0 != ctors ? FindConstructorMatch(info, m) : m;
				continue;
			}
			KeyValuePair<long, int>[] args = SplitArguments(Args, ps.Length);
			if (null == args)
				continue;
			int total = 0;
			for (int i = 0; i < ps.Length && total >= 0; i++)
			{
				Type pt = ps[i].ParameterType;
				if (null != casts && i < casts.Length && null != casts[i])
				{
					if (!pt.IsAssignableFrom(casts[i]))
						total = -1;
					else
						total += CoercionCost(sdyalog, (Pocket*)args[i].Key, args[i].Value, casts[i]);
					continue;
				}
				int cost = CoercionCost(sdyalog, (Pocket*)args[i].Key, args[i].Value, pt);
				total = 0 == cost ? -1 : total + cost;
			}
			if (total > bestCost)
			{
				best = m;
				bestCost = total;
			}
		}
		if (-1 == best && 0 != verbose)
		{
			OutputStatusString(sdyalog, 0, "No overload matches the arguments. Candidates:", 2);
			foreach (MethodBase mb in info)
				if (null != mb)
					OutputStatusString(sdyalog, 1, mb.ToString(), 2);
		}
		return (-1 != best && 0 != ctors) ? FindConstructorMatch(info, best) : best;
	}

	/// <summary>
	/// The arguments converted to the method's parameter types (or the casts given). A ByRef
	/// argument passes its value and is given the value the method leaves there; a trailing
	/// TelsalinInterpreter parameter gets the calling interpreter.
	/// </summary>
	internal unsafe static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, MethodBase method, Type[] casts, LOCALP* Args)
	{
		ParameterInfo[] ps = method.GetParameters();
		int n = ps.Length;
		object interpreter = null;
		if (n > 0 && ps[n - 1].ParameterType == typeof(TelsalinInterpreter) && null == SplitArguments(Args, n))
		{
			interpreter = GetSavedObject(sdyalog->interpreter);
			n--;
		}
		KeyValuePair<long, int>[] args = SplitArguments(Args, n);
		if (null == args)
			throw new ArgumentException("Wrong number of arguments for " + method.ToString());
		object[] values = new object[ps.Length];
		ByRef[] byrefs = null;
		for (int i = 0; i < n; i++)
		{
			Type pt = ps[i].ParameterType;
			Type target = (null != casts && i < casts.Length && null != casts[i]) ? casts[i] : pt;
			Pocket* p = (Pocket*)args[i].Key;
			if (PockKind(p) == POCKTYPES.internalTYPEFPTR && typeof(Delegate).IsAssignableFrom(target))
			{
				values[i] = CreateDelegate(sdyalog, target, (LOCALP*)&p, 0);
				continue;
			}
			ByRef br = (PockKind(p) == POCKTYPES.internalTYPEXTRNID && -1 == args[i].Value) ? ByRef.Convert(PockReference(p)) : null;
			if (null != br && (pt.IsByRef || pt.IsArray))
			{
				if (null == byrefs)
					byrefs = new ByRef[ps.Length];
				byrefs[i] = br;
				values[i] = br.Value;
				continue;
			}
			values[i] = PockToType(sdyalog, args[i].Key, args[i].Value, target);
		}
		if (n < ps.Length)
			values[n] = interpreter;
		ByRefsOfCall = byrefs;
		return values;
	}

	/// <summary>
	/// The ByRef arguments of the last CoerceParameters on this thread, for FillByRefs after the
	/// call.
	/// </summary>
	[ThreadStatic]
	static ByRef[] ByRefsOfCall;

	/// <summary>
	/// Invokes a method (or a constructor, on obj when obj is given) with the arguments in Args,
	/// hands ByRef arguments their new values and returns the result.
	/// </summary>
	internal unsafe static object InvokeWithArgs(sTelsalinInterfaces* sdyalog, MethodBase mb, object obj, Type[] casts, LOCALP* Args)
	{
		object[] values = CoerceParameters(sdyalog, mb, casts, Args);
		ByRef[] byrefs = ByRefsOfCall;
		object r = (mb is ConstructorInfo && null == obj) ? ((ConstructorInfo)mb).Invoke(values) : mb.Invoke(obj, values);
		FillByRefs(byrefs, values);
		return r;
	}

	/// <summary>
	/// Stores a method's result in slot: as an APL value, or as a reference when the method's
	/// rules say so (an interface result, Array.CreateInstance, ByRef.ToStringVector).
	/// </summary>
	internal unsafe static void StoreResult(sTelsalinInterfaces* sdyalog, MethodBase mb, object result, LOCALP* slot)
	{
		if (null == slot || !IsValueReturningMethod(mb))
			return;
		tagGCHANDLE* itype;
		bool asObject = should_save_as_object(result, (MethodInfo)mb, &itype);
		if (null != itype)
			DestroyHandle(itype);
		*(long*)slot = asObject ? (long)RefPock(sdyalog, result, GCHandleType.Normal) : ObjectToPock(sdyalog, result);
	}

	/// <summary>
	/// Reports an exception from a call: to the thread map when there is one, else to the engine.
	/// </summary>
	internal unsafe static int CallFailed(sTelsalinInterfaces* sdyalog, ThreadMap* map, Exception e)
	{
		e = GetInnerException(e);
		if (null == map)
			return ReturnException(sdyalog, e);
		if (TelsalinNet.Utils.IsThreadAbortException(e))
			SyncAbortThread(map);
		else
			SetRequestException(map, e);
		return 0;
	}

	/// <summary>
	/// A member list typed by its members when they are all fields or all methods, as the
	/// back-ends that take it cast it (FieldInfo[], MethodBase[]).
	/// </summary>
	internal static MemberInfo[] TypedMembers(MemberInfo[] list)
	{
		if (Array.TrueForAll(list, m => m is FieldInfo))
			return Array.ConvertAll(list, m => (FieldInfo)m);
		if (Array.TrueForAll(list, m => m is MethodBase))
			return Array.ConvertAll(list, m => (MethodBase)m);
		return list;
	}

	static unsafe MethodBase[] MethodsOf(tagGCHANDLE* methods)
	{
		MemberInfo[] members = GetSavedObject(methods) as MemberInfo[];
		if (null == members)
			return new MethodBase[0];
		return Array.ConvertAll(members, m => m as MethodBase);
	}

	/// <summary>
	/// Calls the method among the candidates that the arguments fit, and stores its result.
	/// </summary>
	internal unsafe static int _ExecuteMethod(sTelsalinInterfaces* sdyalog, strExecuteMethodArgs* args)
	{
		ExecuteMethodFields* f = ExecuteMethodFields.Of(args);
		try
		{
			object o = GetSavedObject(f->handle);
			MethodBase[] mbs = MethodsOf(f->methods);
			Type[] casts = GetSavedObject(f->casts) as Type[];
			int match = FindMatch(sdyalog, mbs, f->args, null, casts, f->verbose, 0);
			if (-1 == match)
				throw new MissingMethodException("No overload of " + MethodName(f->methods) + " takes these arguments");
			object r = InvokeWithArgs(sdyalog, mbs[match], mbs[match].IsStatic ? null : o, casts, f->args);
			StoreResult(sdyalog, mbs[match], r, f->result);
		}
		catch (Exception e)
		{
			return CallFailed(sdyalog, f->map, e);
		}
		return 0;
	}

	/// <summary>
	/// Runs the base class constructor that fits the arguments on the object under construction.
	/// </summary>
	internal unsafe static int _CallBaseConstructor(sTelsalinInterfaces* sdyalog, strExecuteMethodArgs* args)
	{
		ExecuteMethodFields* f = ExecuteMethodFields.Of(args);
		try
		{
			object o = GetSavedObject(f->handle);
			Type t = GetSavedType(o, f->type);
			MethodBase[] ctors = find_ctors(t.BaseType);
			int match = FindMatch(sdyalog, ctors, f->args, null, null, f->verbose, 0);
			if (-1 == match)
				throw new MissingMethodException("No base constructor of " + t.BaseType.FullName + " takes these arguments");
			InvokeWithArgs(sdyalog, ctors[match], o, null, f->args);
		}
		catch (Exception e)
		{
			return CallFailed(sdyalog, f->map, e);
		}
		return 0;
	}

	static unsafe PropertyInfo FirstProperty(tagGCHANDLE* props)
	{
		MemberInfo[] members = GetSavedObject(props) as MemberInfo[];
		foreach (MemberInfo m in members)
			if (m is PropertyInfo)
				return (PropertyInfo)m;
		throw new MissingMemberException("Not a property");
	}

	/// <summary>
	/// Reads a property (same shape as _GetField); an indexed property takes its indexes from the
	/// pocket in args, which then receives the value.
	/// </summary>
	internal unsafe static int _GetProperty(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* props, LOCALP* args, ThreadMap* map)
	{
		try
		{
			object o = GetSavedObject(handle);
			PropertyInfo pi = FirstProperty(props);
			object val;
			if (pi.GetIndexParameters().Length > 0)
				val = InvokeWithArgs(sdyalog, pi.GetGetMethod(true), o, null, args);
			else
				val = pi.GetValue(o, null);
			*(long*)args = ObjectToPock(sdyalog, val);
		}
		catch (Exception e)
		{
			return CallFailed(sdyalog, map, e);
		}
		return 0;
	}

	/// <summary>
	/// Sets a property (same shape as _SetField). With indexable set and an indexed property, args
	/// holds a vector of the indexes followed by the value.
	/// </summary>
	internal unsafe static int _SetProperty(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* props, LOCALP* args, ThreadMap* map, int indexable)
	{
		try
		{
			object o = GetSavedObject(handle);
			PropertyInfo pi = FirstProperty(props);
			if (0 != indexable && pi.GetIndexParameters().Length > 0)
				InvokeWithArgs(sdyalog, pi.GetSetMethod(true), o, null, args);
			else
				pi.SetValue(o, PockToType(sdyalog, *(long*)args, -1, pi.PropertyType), null);
		}
		catch (Exception e)
		{
			return CallFailed(sdyalog, map, e);
		}
		return 0;
	}

	internal unsafe static MethodBase GetMethodMatchMethod(tagNET_FROM_APL* from_apl)
	{
		return GetSavedObject(NetFromAplFields.Of(from_apl)->chosen) as MethodBase;
	}

	/// <summary>
	/// Invokes the chosen member on the block's object and stores the result.
	/// </summary>
	internal unsafe static int _InvokeMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl, MethodBase mb)
	{
		NetFromAplFields* f = NetFromAplFields.Of(from_apl);
		try
		{
			object o = GetSavedObject(f->handle);
			object r = InvokeWithArgs(sdyalog, mb, mb.IsStatic ? null : o, GetSavedObject(f->casts) as Type[], f->args);
			StoreResult(sdyalog, mb, r, f->result);
		}
		catch (Exception e)
		{
			return CallFailed(sdyalog, f->map, e);
		}
		return 0;
	}

	/// <summary>
	/// Chooses among the block's candidates; the choice goes into the block. Returns 1 when one fits.
	/// </summary>
	static unsafe int ChooseMatch(sTelsalinInterfaces* sdyalog, NetFromAplFields* f, MethodBase[] candidates)
	{
		f->match = FindMatch(sdyalog, candidates, f->args, GetSavedObject(f->types) as Type[], GetSavedObject(f->casts) as Type[], f->verbose, 0);
		if (-1 == f->match)
			return 0;
		f->chosen = SaveObject(candidates[f->match]);
		return 1;
	}

	/// <summary>
	/// Chooses the method by the given parameter types or casts and calls it.
	/// </summary>
	internal unsafe static int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		NetFromAplFields* f = NetFromAplFields.Of(from_apl);
		if (0 == ChooseMatch(sdyalog, f, MethodsOf(f->methods)))
			return CallFailed(sdyalog, f->map, new MissingMethodException("No overload of " + MethodName(f->methods) + " has these parameter types"));
		return _InvokeMethodMatch(sdyalog, from_apl);
	}

	/// <summary>
	/// Chooses the constructor of the block's type's base class that the arguments fit; 1, else
	/// the failure as CallFailed reports it.
	/// </summary>
	internal unsafe static int _FindBaseConstructorMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		NetFromAplFields* f = NetFromAplFields.Of(from_apl);
		Type t = GetSavedType(GetSavedObject(f->handle), f->type);
		if (0 == ChooseMatch(sdyalog, f, find_ctors(t.BaseType)))
			return CallFailed(sdyalog, f->map, new MissingMethodException("No base constructor of " + t.BaseType.FullName + " takes these arguments"));
		return 1;
	}

	/// <summary>
	/// Chooses the getter of an indexed property by its index arguments and reads it.
	/// </summary>
	internal unsafe static int _FindPropMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl)
	{
		NetFromAplFields* f = NetFromAplFields.Of(from_apl);
		List<MethodBase> getters = new List<MethodBase>();
		foreach (MemberInfo m in GetSavedObject(f->methods) as MemberInfo[])
		{
			PropertyInfo pi = m as PropertyInfo;
			if (null != pi && null != pi.GetGetMethod(true))
				getters.Add(pi.GetGetMethod(true));
		}
		if (0 == ChooseMatch(sdyalog, f, getters.ToArray()))
			return CallFailed(sdyalog, f->map, new MissingMemberException("No indexer takes these indexes"));
		return _InvokeMethodMatch(sdyalog, from_apl);
	}

	/// <summary>
	/// A delegate of type t that runs the APL function the pocket refers to, in APL instance n (0:
	/// the root): a class made for t's signature whose Invoke forwards to ToTelsalin.Call.
	/// </summary>
	internal unsafe static Delegate CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, LOCALP* p, int n)
	{
		string fn = _IsFunction(*(long*)p);
		if (null == fn)
			throw new ArgumentException("A delegate needs a function reference");
		MethodInfo invoke = t.GetMethod("Invoke");
		string name = "TelsalinDelegate_" + ((uint)t.AssemblyQualifiedName.GetHashCode()).ToString("x8");
		Type helper = GetDelegateType(name, fn, invoke);
		object target = Activator.CreateInstance(helper, new object[] { (nint)sdyalog, (nint)0, 0, n, fn, null, null });
		return Delegate.CreateDelegate(t, target, helper.GetMethod("Invoke", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
	}

	/// <summary>
	/// Runs operator method opname (op_Addition, op_UnaryNegation, …) of the operands' types on
	/// them (r alone when there is no left operand). An operand without a handle is the APL value
	/// in args; a number fits a numeric parameter, and two plain numbers use Decimal's operators.
	/// = and ≠ without an operator method compare with Equals. Null when nothing fits.
	/// </summary>
	internal unsafe static object RunOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* l, tagGCHANDLE* r, char* opname, int fn)
	{
		string name = new string(opname);
		object value = null != args && 0 != *(long*)args ? PockToObject(sdyalog, *(long*)args) : null;
		object left = null != l ? GetSavedObject(l) : null == r ? null : value, right = null != r ? GetSavedObject(r) : value;
		bool monadic = null == l && null == left;
		object[] operands = monadic ? new object[] { right } : new object[] { left, right };
		List<Type> owners = new List<Type>();
		foreach (object o in operands)
			if (null != o && !owners.Contains(o.GetType()))
				owners.Add(o.GetType());
		if (Array.TrueForAll(operands, IsNumber))
			owners.Add(typeof(decimal));
		foreach (Type t in owners)
		{
			foreach (MethodInfo m in FindMethods(t, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != operands.Length)
					continue;
				object[] values = new object[ps.Length];
				bool fits = true;
				for (int i = 0; i < ps.Length && fits; i++)
				{
					Type pt = ps[i].ParameterType;
					values[i] = operands[i];
					if (null == operands[i])
						fits = !pt.IsValueType;
					else if (!pt.IsInstanceOfType(operands[i]))
					{
						fits = IsNumber(operands[i]) && (pt.IsPrimitive || pt == typeof(decimal));
						if (fits)
							values[i] = Convert.ChangeType(operands[i], pt);
					}
				}
				if (fits)
					return m.Invoke(null, values);
			}
		}
		if (!monadic && ('=' == fn || '≠' == fn))
			return Equals(left, right) == ('=' == fn);
		return null;
	}

	static bool IsNumber(object o)
	{
		return o is IConvertible && (o.GetType().IsPrimitive && !(o is bool) && !(o is char) || o is decimal);
	}
}
