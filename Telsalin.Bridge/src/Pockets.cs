using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Telsalin;
using Telsalin.Interop;
using Telsalin.TypeConverters;

/// <summary>
/// Pockets: the engine's arrays, laid out as stubs/TelsalinEngine/README.md says. Reading them,
/// building them, and converting between them and .NET objects.
/// </summary>
internal partial class Module1
{
	internal const int POCK_KIND = 8, POCK_ELTYPE = 12, POCK_RANK = 16, POCK_COUNT = 24, POCK_SHAPE = 32;

	internal static unsafe POCKTYPES PockKind(Pocket* p) { return (POCKTYPES)(*(int*)((byte*)p + POCK_KIND)); }
	internal static unsafe ELTYPES PockElType(Pocket* p) { return (ELTYPES)(*(int*)((byte*)p + POCK_ELTYPE)); }
	internal static unsafe int PockRank(Pocket* p) { return *(int*)((byte*)p + POCK_RANK); }
	internal static unsafe long PockCount(Pocket* p) { return *(long*)((byte*)p + POCK_COUNT); }
	internal static unsafe long PockShape(Pocket* p, int axis) { return ((long*)((byte*)p + POCK_SHAPE))[axis]; }
	internal static unsafe byte* PockData(Pocket* p) { return (byte*)p + POCK_SHAPE + 8 * PockRank(p); }

	internal static int ElementWidth(ELTYPES et)
	{
		switch (et)
		{
			case ELTYPES.APLBOOL: case ELTYPES.APLSINT: case ELTYPES.APLWCHAR8: return 1;
			case ELTYPES.APLINTG: case ELTYPES.APLWCHAR16: return 2;
			case ELTYPES.APLLONG: case ELTYPES.APLWCHAR32: return 4;
			case ELTYPES.APLCMPX: case ELTYPES.APLDECF_BID: return 16;
			default: return 8;
		}
	}

	internal static bool IsCharType(ELTYPES et)
	{
		return et == ELTYPES.APLWCHAR8 || et == ELTYPES.APLWCHAR16 || et == ELTYPES.APLWCHAR32 || et == ELTYPES.APLNCHAR;
	}

	/// <summary>
	/// A new pocket from the engine's memory: its header filled in, data zeroed.
	/// </summary>
	internal static unsafe Pocket* PockAlloc(sTelsalinInterfaces* s, POCKTYPES kind, ELTYPES et, long[] shape)
	{
		long count = 1;
		foreach (long n in shape) count *= n;
		long bytes = POCK_SHAPE + 8 * shape.Length + ((count * ElementWidth(et) + 7) & ~7L);
		Pocket* p = MemAlloc(s, bytes);
		*(int*)((byte*)p + POCK_KIND) = (int)kind;
		*(int*)((byte*)p + POCK_ELTYPE) = (int)et;
		*(int*)((byte*)p + POCK_RANK) = shape.Length;
		*(long*)((byte*)p + POCK_COUNT) = count;
		for (int i = 0; i < shape.Length; i++)
			((long*)((byte*)p + POCK_SHAPE))[i] = shape[i];
		return p;
	}

	internal static unsafe void PockAddRef(sTelsalinInterfaces* s, Pocket* p) { MemAddRef(s, p); }
	internal static unsafe void PockRelease(sTelsalinInterfaces* s, Pocket* p) { MemRelease(s, p); }

	/// <summary>
	/// Element i of a simple numeric pocket, as a long (doubles and decimals are truncated).
	/// </summary>
	internal static unsafe long ElementAsLong(Pocket* p, long i)
	{
		byte* d = PockData(p);
		switch (PockElType(p))
		{
			case ELTYPES.APLBOOL: return d[i];
			case ELTYPES.APLSINT: return ((sbyte*)d)[i];
			case ELTYPES.APLINTG: return ((short*)d)[i];
			case ELTYPES.APLLONG: return ((int*)d)[i];
			case ELTYPES.APLDOUB: return (long)((double*)d)[i];
			case ELTYPES.APLDECF_BID: return decf_to_int64(((BID_UINT128*)d)[i]);
			case ELTYPES.APLWCHAR8: return d[i];
			case ELTYPES.APLWCHAR16: return ((ushort*)d)[i];
			case ELTYPES.APLWCHAR32: return ((int*)d)[i];
		}
		throw new InvalidCastException("Not a simple numeric array");
	}

	internal static unsafe double ElementAsDouble(Pocket* p, long i)
	{
		byte* d = PockData(p);
		switch (PockElType(p))
		{
			case ELTYPES.APLDOUB: return ((double*)d)[i];
			case ELTYPES.APLDECF_BID: return decf_to_double(((BID_UINT128*)d)[i]);
			case ELTYPES.APLCMPX: return ((double*)d)[2 * i];
		}
		return ElementAsLong(p, i);
	}

	internal static unsafe BID_UINT128 ElementAsDecf(Pocket* p, long i)
	{
		switch (PockElType(p))
		{
			case ELTYPES.APLDECF_BID: return ((BID_UINT128*)PockData(p))[i];
			case ELTYPES.APLDOUB: return decf_from_double(ElementAsDouble(p, i));
		}
		return decf_from_int64(ElementAsLong(p, i));
	}

	internal static unsafe char ElementAsChar(Pocket* p, long i)
	{
		return (char)ElementAsLong(p, i);
	}

	/// <summary>
	/// Item i of a nested pocket.
	/// </summary>
	internal static unsafe Pocket* ElementPocket(Pocket* p, long i)
	{
		return ((Pocket**)PockData(p))[i];
	}

	/// <summary>
	/// The saved object of a .NET-reference pocket.
	/// </summary>
	internal static unsafe object PockReference(Pocket* p)
	{
		return GetSavedObject(*(tagGCHANDLE**)PockData(p));
	}

	internal static unsafe bool Exists(Pocket* p, ulong n)
	{
		return null != p && (ulong)PockCount(p) > n;
	}

	internal static unsafe int nthint_val(Pocket* p, ulong n)
	{
		return PockElType(p) == ELTYPES.APLPNTR ? (int)ElementAsLong(ElementPocket(p, (long)n), 0) : (int)ElementAsLong(p, (long)n);
	}

	/// <summary>
	/// 1 when every element is an integer from 0 to 255.
	/// </summary>
	internal static unsafe int IsByteRange(Pocket* p)
	{
		ELTYPES et = PockElType(p);
		if (PockKind(p) != POCKTYPES.TYPESIMPLE || (et != ELTYPES.APLBOOL && et != ELTYPES.APLSINT && et != ELTYPES.APLINTG && et != ELTYPES.APLLONG))
			return 0;
		for (long i = 0, n = PockCount(p); i < n; i++)
		{
			long v = ElementAsLong(p, i);
			if (v < 0 || v > 255)
				return 0;
		}
		return 1;
	}

	/// <summary>
	/// Non-null (the function's name) when the pocket is a function reference.
	/// </summary>
	internal static unsafe string _IsFunction(long pocket)
	{
		Pocket* p = (Pocket*)pocket;
		if (null == p || PockKind(p) != POCKTYPES.internalTYPEFPTR)
			return null;
		return PockToString(p);
	}

	/// <summary>
	/// The characters of a character pocket (of any rank), in ravel order.
	/// </summary>
	internal static unsafe string PockToString(Pocket* p)
	{
		long n = PockCount(p);
		if (!IsCharType(PockElType(p)))
			throw new InvalidCastException("Not a character array");
		char[] c = new char[n];
		for (long i = 0; i < n; i++)
			c[i] = ElementAsChar(p, i);
		return new string(c);
	}

	internal static unsafe string PockToString(long pocket)
	{
		return PockToString((Pocket*)pocket);
	}

	// ---- .NET to pocket ----

	static unsafe Pocket* ScalarPock(sTelsalinInterfaces* s, ELTYPES et)
	{
		return PockAlloc(s, POCKTYPES.TYPESIMPLE, et, new long[0]);
	}

	/// <summary>
	/// The narrowest integer element type that holds every value.
	/// </summary>
	static ELTYPES IntegerType(long min, long max)
	{
		if (min >= 0 && max <= 1) return ELTYPES.APLBOOL;
		if (min >= sbyte.MinValue && max <= sbyte.MaxValue) return ELTYPES.APLSINT;
		if (min >= short.MinValue && max <= short.MaxValue) return ELTYPES.APLINTG;
		if (min >= int.MinValue && max <= int.MaxValue) return ELTYPES.APLLONG;
		return ELTYPES.APLDOUB;
	}

	static unsafe void StoreNumber(byte* d, ELTYPES et, long i, object v)
	{
		switch (et)
		{
			case ELTYPES.APLBOOL: d[i] = (byte)Convert.ToInt64(v); break;
			case ELTYPES.APLSINT: ((sbyte*)d)[i] = (sbyte)Convert.ToInt64(v); break;
			case ELTYPES.APLINTG: ((short*)d)[i] = (short)Convert.ToInt64(v); break;
			case ELTYPES.APLLONG: ((int*)d)[i] = (int)Convert.ToInt64(v); break;
			case ELTYPES.APLDOUB: ((double*)d)[i] = Convert.ToDouble(v); break;
			case ELTYPES.APLDECF_BID: ((BID_UINT128*)d)[i] = v is Dec128 ? ((Dec128)v)._dvalue : Dec128.Parse(((decimal)v).ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture)._dvalue; break;
			case ELTYPES.APLWCHAR16: ((char*)d)[i] = Convert.ToChar(v); break;
		}
	}

	/// <summary>
	/// Element type for a simple .NET value, or INVALID when it is not one. Integers get the
	/// narrowest type that holds the values given.
	/// </summary>
	static ELTYPES SimpleElType(Type t, IEnumerable<object> values)
	{
		if (t == typeof(char)) return ELTYPES.APLWCHAR16;
		if (t == typeof(bool)) return ELTYPES.APLBOOL;
		if (t == typeof(Dec128)) return ELTYPES.APLDECF_BID;
		if (t.IsEnum) return ELTYPES.INVALID;
		switch (Type.GetTypeCode(t))
		{
			case TypeCode.Double: case TypeCode.Single: return ELTYPES.APLDOUB;
			case TypeCode.Decimal: return ELTYPES.APLDECF_BID;
			case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
			case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
				long min = 0, max = 0;
				foreach (object v in values)
				{
					if (v is ulong && (ulong)v > long.MaxValue) return ELTYPES.APLDOUB;
					long x = Convert.ToInt64(v);
					min = Math.Min(min, x);
					max = Math.Max(max, x);
				}
				return IntegerType(min, max);
		}
		return ELTYPES.INVALID;
	}

	static IEnumerable<object> Ravel(Array a)
	{
		foreach (object o in a) yield return o;
	}

	static long[] ShapeOf(Array a)
	{
		long[] shape = new long[a.Rank];
		for (int i = 0; i < a.Rank; i++) shape[i] = a.GetLength(i);
		return shape;
	}

	/// <summary>
	/// Converts a .NET object to a new pocket: a registered converter first; then numbers, chars,
	/// bools and decimals as scalars; strings as character vectors; arrays of those as simple
	/// arrays of the same shape; other arrays as nested arrays; anything else (null included) as
	/// a .NET reference, held by a handle of kind gcflags (0 strong, else weak). reuse is 1 when
	/// the result goes into a caller's slot.
	/// </summary>
	internal static unsafe Pocket* ObjectToPockCore(sTelsalinInterfaces* s, object obj, int reuse, uint gcflags)
	{
		Pocket* p = null;
		if (null != obj && Converters.RunCustomConvertToPocket(s, obj.GetType(), obj, &p) && null != p)
			return p;
		string str = obj as string;
		if (null != str)
		{
			p = PockAlloc(s, POCKTYPES.TYPESIMPLE, ELTYPES.APLWCHAR16, new long[] { str.Length });
			char* d = (char*)PockData(p);
			for (int i = 0; i < str.Length; i++) d[i] = str[i];
			return p;
		}
		Array arr = obj as Array;
		if (null != arr)
		{
			ELTYPES et = SimpleElType(arr.GetType().GetElementType(), Ravel(arr));
			long[] shape = ShapeOf(arr);
			if (et == ELTYPES.INVALID)
			{
				p = PockAlloc(s, POCKTYPES.TYPESIMPLE, ELTYPES.APLPNTR, shape);
				long i = 0;
				foreach (object o in arr)
					((Pocket**)PockData(p))[i++] = ObjectToPockCore(s, o, reuse, gcflags);
				return p;
			}
			p = PockAlloc(s, POCKTYPES.TYPESIMPLE, et, shape);
			long k = 0;
			foreach (object o in arr)
				StoreNumber(PockData(p), et, k++, o);
			return p;
		}
		if (null != obj)
		{
			ELTYPES et = SimpleElType(obj.GetType(), new object[] { obj });
			if (et != ELTYPES.INVALID)
			{
				p = ScalarPock(s, et);
				StoreNumber(PockData(p), et, 0, obj);
				return p;
			}
		}
		return RefPock(s, obj, 0 == gcflags ? GCHandleType.Normal : GCHandleType.Weak);
	}

	/// <summary>
	/// A pocket that holds o as a .NET reference, by a handle of the given kind.
	/// </summary>
	internal static unsafe Pocket* RefPock(sTelsalinInterfaces* s, object o, GCHandleType type)
	{
		Pocket* p = PockAlloc(s, POCKTYPES.internalTYPEXTRNID, ELTYPES.APLPNTR, new long[0]);
		*(tagGCHANDLE**)PockData(p) = DoSaveObject(o, type);
		return p;
	}

	/// <summary>
	/// Stores the converted object in lp; returns 0, or the APL error number when it fails.
	/// </summary>
	internal static unsafe int ObjectToPock(sTelsalinInterfaces* s, object obj, LOCALP* lp)
	{
		try
		{
			*(long*)lp = ObjectToPock(s, obj);
			return 0;
		}
		catch (Exception e)
		{
			return ReturnException(s, e);
		}
	}

	internal static unsafe long StringToPock(sTelsalinInterfaces* s, string str)
	{
		return ObjectToPock(s, str ?? "");
	}

	/// <summary>
	/// A list as a nested vector.
	/// </summary>
	internal static unsafe long ObjectListToPock<T>(sTelsalinInterfaces* s, List<T> list)
	{
		Pocket* p = PockAlloc(s, POCKTYPES.TYPESIMPLE, ELTYPES.APLPNTR, new long[] { list.Count });
		for (int i = 0; i < list.Count; i++)
			((Pocket**)PockData(p))[i] = ObjectToPockCore(s, list[i], 1, 0);
		return (long)p;
	}

	// ---- pocket to .NET ----

	/// <summary>
	/// A .NET array of element type et with the pocket's shape (rank 0 gives no array).
	/// </summary>
	static unsafe Array NewArray(Pocket* p, Type et)
	{
		int[] lengths = new int[PockRank(p)];
		for (int i = 0; i < lengths.Length; i++) lengths[i] = (int)PockShape(p, i);
		return Array.CreateInstance(et, lengths);
	}

	/// <summary>
	/// Puts the values in ravel order into a (possibly multi-dimensional) array.
	/// </summary>
	static void FillRavel(Array a, Func<long, object> value)
	{
		int[] index = new int[a.Rank];
		for (long i = 0, n = a.Length; i < n; i++)
		{
			a.SetValue(value(i), index);
			for (int axis = a.Rank - 1; axis >= 0; axis--)
			{
				if (++index[axis] < a.GetLength(axis)) break;
				index[axis] = 0;
			}
		}
	}

	/// <summary>
	/// The natural .NET value of element i of a simple pocket.
	/// </summary>
	static unsafe object NaturalElement(sTelsalinInterfaces* s, Pocket* p, long i)
	{
		switch (PockElType(p))
		{
			case ELTYPES.APLBOOL: case ELTYPES.APLSINT: case ELTYPES.APLINTG: case ELTYPES.APLLONG:
				return (int)ElementAsLong(p, i);
			case ELTYPES.APLDOUB: return ElementAsDouble(p, i);
			case ELTYPES.APLDECF_BID: return new Dec128(ElementAsDecf(p, i));
			case ELTYPES.APLCMPX: return ElementAsDouble(p, i);
			case ELTYPES.APLPNTR: return PockToObject(s, ElementPocket(p, i));
		}
		return ElementAsChar(p, i);
	}

	static Type NaturalType(ELTYPES et)
	{
		switch (et)
		{
			case ELTYPES.APLBOOL: case ELTYPES.APLSINT: case ELTYPES.APLINTG: case ELTYPES.APLLONG: return typeof(int);
			case ELTYPES.APLDOUB: case ELTYPES.APLCMPX: return typeof(double);
			case ELTYPES.APLDECF_BID: return typeof(Dec128);
			case ELTYPES.APLPNTR: return typeof(object);
		}
		return typeof(char);
	}

	/// <summary>
	/// The natural .NET object: a scalar number as int, double or Dec128; a character scalar as
	/// char and a character vector as string; other arrays as arrays of the same shape (nested
	/// ones as object arrays); a .NET reference as its object.
	/// </summary>
	internal static unsafe object PockToObject(sTelsalinInterfaces* s, Pocket* p)
	{
		if (null == p)
			return null;
		if (PockKind(p) == POCKTYPES.internalTYPEXTRNID)
			return PockReference(p);
		ELTYPES et = PockElType(p);
		if (0 == PockRank(p))
			return NaturalElement(s, p, 0);
		if (1 == PockRank(p) && IsCharType(et))
			return PockToString(p);
		Array a = NewArray(p, NaturalType(et));
		FillRavel(a, i => NaturalElement(s, p, i));
		return a;
	}

	internal static unsafe object PockToObject(sTelsalinInterfaces* s, long pocket)
	{
		return PockToObject(s, (Pocket*)pocket);
	}

	/// <summary>
	/// Nested or reference pocket to its object.
	/// </summary>
	internal static unsafe object NSRtoObject(sTelsalinInterfaces* s, Pocket* p)
	{
		return PockToObject(s, p);
	}

	/// <summary>
	/// A .NET array of t's element type with the pocket's shape; a rank-1 target takes the ravel.
	/// </summary>
	internal static unsafe Array CreateSimpleArray(Pocket* p, Type t)
	{
		Type et = t.GetElementType();
		if (1 == t.GetArrayRank() && 1 != PockRank(p))
			return Array.CreateInstance(et, (int)PockCount(p));
		return NewArray(p, et);
	}

	/// <summary>
	/// Fills a from the items of a pocket, each converted to a's element type.
	/// </summary>
	internal static unsafe void APLPNTRFillArrayint(sTelsalinInterfaces* s, Pocket* p, Type t, Array a)
	{
		Type et = t.GetElementType();
		FillRavel(a, i => PockToType(s, (long)p, (int)i, et));
	}

	/// <summary>
	/// Element el of p (el -1: p itself) converted to t. The conversion is chosen from p's element
	/// type and t: a registered converter, the .NET object of a reference, else the converter
	/// named APL{element type}To{target}; a converter that gives null means the value does not
	/// convert (InvalidCastException). An object[] target takes each item as an object; targets
	/// by reference take their element type.
	/// </summary>
	internal static unsafe object PockToType(sTelsalinInterfaces* s, long pocket, int el, Type t)
	{
		Pocket* p = (Pocket*)pocket;
		if (t.IsByRef)
			t = t.GetElementType();
		object custom = null;
		if (-1 == el && Converters.RunCustomConvertFromPocket(s, t, ref custom, p))
			return custom;
		if (-1 != el && PockElType(p) == ELTYPES.APLPNTR)
			return PockToType(s, (long)ElementPocket(p, el), -1, t);
		if (PockKind(p) == POCKTYPES.internalTYPEXTRNID)
			return ConvertReference(PockReference(p), t);
		if (-1 == el && t == typeof(object[]))
		{
			Array items = CreateSimpleArray(p, t);
			FillRavel(items, i => NaturalElement(s, p, i));
			return items;
		}
		object r = FindConverter(s, PockElType(p), t)(s, p, el, t);
		if (null == r)
			throw new InvalidCastException("Cannot convert APL value to " + t.FullName);
		return r;
	}

	/// <summary>
	/// A .NET object passed back from APL, as type t.
	/// </summary>
	static object ConvertReference(object o, Type t)
	{
		if (null == o || t.IsInstanceOfType(o))
			return o;
		if (o is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
			return Convert.ChangeType(o, t);
		throw new InvalidCastException("Cannot convert " + o.GetType().FullName + " to " + t.FullName);
	}

	/// <summary>
	/// The shape of the APL{type}To{target} converters.
	/// </summary>
	internal unsafe delegate object APLConverter(sTelsalinInterfaces* s, Pocket* p, int el, Type t);

	static readonly Dictionary<string, APLConverter> converterMethods = new Dictionary<string, APLConverter>();

	/// <summary>
	/// The name of the target in converter names: Enum, Dec128, Object, or t's TypeCode; arrays
	/// name their element type.
	/// </summary>
	static string TargetName(Type t)
	{
		if (t.IsArray) t = t.GetElementType();
		if (t.IsEnum) return "Enum";
		if (t == typeof(Dec128)) return "Dec128";
		TypeCode tc = Type.GetTypeCode(t);
		return tc == TypeCode.Object ? "Object" : tc.ToString();
	}

	static string SourceName(ELTYPES et)
	{
		switch (et)
		{
			case ELTYPES.APLDECF_BID: case ELTYPES.APLDECF_DPD: return "APLDECF";
			case ELTYPES.APLCMPX: case ELTYPES.APLRATS: return "APLDOUB";
		}
		return et.ToString();
	}

	/// <summary>
	/// The converter for an element type and target: the Module1 method of that name, else the
	/// general number, character or nested conversion.
	/// </summary>
	static unsafe APLConverter FindConverter(sTelsalinInterfaces* s, ELTYPES et, Type t)
	{
		string name = SourceName(et) + "To" + TargetName(t);
		APLConverter c;
		lock (converterMethods)
		{
			if (!converterMethods.TryGetValue(name, out c))
			{
				MethodInfo m = typeof(Module1).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
				c = null == m ? null : (APLConverter)Delegate.CreateDelegate(typeof(APLConverter), m);
				converterMethods.Add(name, c);
			}
		}
		if (null != c)
			return c;
		if (et == ELTYPES.APLPNTR)
			return APLPNTRToObject;
		if (IsCharType(et))
			return APLCHARToObject;
		return (sp, p, el, type) => APLNumberTo(p, el, type);
	}

	/// <summary>
	/// A number (el ≥ 0: element el; -1: the whole pocket, a scalar or, for an array target, every
	/// element) converted to t or t's element type; a value out of range for t throws
	/// OverflowException. Gives null for a target that numbers do not convert to.
	/// </summary>
	internal static unsafe object APLNumberTo(Pocket* p, int el, Type t)
	{
		if (t.IsArray && -1 == el)
		{
			Array a = CreateSimpleArray(p, t);
			Type et = t.GetElementType();
			object first = PockCount(p) > 0 ? APLNumberTo(p, 0, et) : null;
			if (PockCount(p) > 0 && null == first)
				return null;
			FillRavel(a, i => APLNumberTo(p, (int)i, et));
			return a;
		}
		long i0 = -1 == el ? 0 : el;
		if (-1 == el && t == typeof(object))
			return PockToObject(null, p);
		if (-1 == el && 1 != PockCount(p))
			return null;
		Type target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
		ELTYPES src = PockElType(p);
		object v;
		if (src == ELTYPES.APLDECF_BID)
			v = new Dec128(ElementAsDecf(p, i0));
		else if (src == ELTYPES.APLDOUB || src == ELTYPES.APLCMPX)
			v = ElementAsDouble(p, i0);
		else
			v = ElementAsLong(p, i0);
		object r;
		if (target == typeof(Dec128))
			r = v is Dec128 ? v : v is double ? new Dec128((double)v) : (object)new Dec128((long)v);
		else if (target == typeof(object))
			r = v is long ? (object)(int)(long)v : v;
		else if (target == typeof(bool))
			r = 0 != Convert.ToDouble(v is Dec128 ? Dec128.ToDouble((Dec128)v) : v);
		else
		{
			TypeCode tc = Type.GetTypeCode(target);
			if (tc < TypeCode.SByte || tc > TypeCode.Decimal)
				return null;
			if (v is Dec128)
				v = tc == TypeCode.Decimal ? (object)((Dec128)v).ToDecimal(null) : Dec128.ToDouble((Dec128)v);
			if (v is double && tc >= TypeCode.SByte && tc <= TypeCode.UInt64 && Math.Floor((double)v) != (double)v)
				return null;
			r = Convert.ChangeType(v, target);
		}
		return t.IsEnum ? Enum.ToObject(t, r) : r;
	}

	internal static unsafe object APLBOOLToBoolean(sTelsalinInterfaces* s, Pocket* p, int el, Type t) { return APLNumberTo(p, el, t); }
	internal static unsafe object APLSINTToInt32(sTelsalinInterfaces* s, Pocket* p, int el, Type t) { return APLNumberTo(p, el, t); }
	internal static unsafe object APLINTGToInt32(sTelsalinInterfaces* s, Pocket* p, int el, Type t) { return APLNumberTo(p, el, t); }
	internal static unsafe object APLLONGToInt32(sTelsalinInterfaces* s, Pocket* p, int el, Type t) { return APLNumberTo(p, el, t); }

	/// <summary>
	/// Characters to object or char: a scalar (or element el) as char, a vector as string, a char
	/// array target as char[]; other targets do not convert.
	/// </summary>
	internal static unsafe object APLCHARToObject(sTelsalinInterfaces* s, Pocket* p, int el, Type t)
	{
		if (t.IsArray && t.GetElementType() == typeof(char) && -1 == el)
		{
			Array a = CreateSimpleArray(p, t);
			FillRavel(a, i => ElementAsChar(p, i));
			return a;
		}
		if (-1 != el)
			return ElementAsChar(p, el);
		if (t == typeof(char))
			return 1 == PockCount(p) ? (object)ElementAsChar(p, 0) : null;
		if (t != typeof(object))
			return null;
		return 0 == PockRank(p) ? (object)ElementAsChar(p, 0) : PockToObject(s, p);
	}

	/// <summary>
	/// A nested array (or its item el) to t: an array target is filled item by item; object takes
	/// the natural value.
	/// </summary>
	internal static unsafe object APLPNTRToObject(sTelsalinInterfaces* s, Pocket* p, int el, Type t)
	{
		if (-1 != el)
			return PockToType(s, (long)ElementPocket(p, el), -1, t);
		if (t.IsArray)
		{
			Array a = CreateSimpleArray(p, t);
			APLPNTRFillArrayint(s, p, t, a);
			return a;
		}
		if (t == typeof(object))
			return PockToObject(s, p);
		return 1 == PockCount(p) ? PockToType(s, (long)ElementPocket(p, 0), -1, t) : null;
	}

	/// <summary>
	/// Nonzero when the pocket converts to t.
	/// </summary>
	internal static unsafe int CanCoerce(sTelsalinInterfaces* s, Pocket* p, Type t, TypeCode tcode)
	{
		try
		{
			PockToType(s, (long)p, -1, t);
			return 1;
		}
		catch (Exception)
		{
			return 0;
		}
	}

	internal static unsafe int CallCanCoerce(sTelsalinInterfaces* s, Pocket* p, Type t, TypeCode tcode)
	{
		return CanCoerce(s, p, t, tcode);
	}
}
