using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Telsalin;
using Telsalin.Interop;

/// <summary>
/// The fields of GetMethodDisplayFormArgs: a member to describe and the buffer for its text.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct MethodDisplayFormFields
{
	/// <summary>
	/// A MemberInfo, or a MemberInfo[] with index naming the one to describe.
	/// </summary>
	public tagGCHANDLE* member;
	public char* buf;
	public int len;
	public int index;
	/// <summary>
	/// Out: the length of the text.
	/// </summary>
	public int written;
}

/// <summary>
/// The back-ends of the engine's callbacks that are not part of the call engine.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// The engine's ⎕AV: Unicode character for each of the 256 positions (null until set).
	/// </summary>
	internal static char[] AVTable;

	/// <summary>
	/// The .NET operator method for an APL primitive.
	/// </summary>
	internal static string OperatorName(char fn, bool monadic)
	{
		if (monadic)
		{
			switch (fn)
			{
				case '-': return "op_UnaryNegation";
				case '+': return "op_UnaryPlus";
				case '~': return "op_LogicalNot";
			}
			return null;
		}
		switch (fn)
		{
			case '+': return "op_Addition";
			case '-': return "op_Subtraction";
			case '×': return "op_Multiply";
			case '÷': return "op_Division";
			case '|': return "op_Modulus";
			case '=': return "op_Equality";
			case '≠': return "op_Inequality";
			case '<': return "op_LessThan";
			case '≤': return "op_LessThanOrEqual";
			case '>': return "op_GreaterThan";
			case '≥': return "op_GreaterThanOrEqual";
			case '∧': return "op_BitwiseAnd";
			case '∨': return "op_BitwiseOr";
		}
		return null;
	}

	/// <summary>
	/// Text for a member list (one member a line) or a type (full: assembly-qualified name), at
	/// most len characters; returns the length.
	/// </summary>
	internal unsafe static int _GetDesc(tagGCHANDLE* handle, tagGCHANDLE* type, char* buf, int len, int full)
	{
		object o = GetSavedObject(handle);
		string text;
		MemberInfo[] members = o as MemberInfo[];
		if (null != members)
		{
			StringBuilder sb = new StringBuilder();
			foreach (MemberInfo m in members)
				if (null != m)
					sb.Append(sb.Length > 0 ? "\n" : "").Append(m.ToString());
			text = sb.ToString();
		}
		else
		{
			Type t = o as Type ?? GetSavedType(o, type);
			text = null == t ? "" : (0 != full ? t.AssemblyQualifiedName : t.FullName);
		}
		return CopyString(text, buf, len);
	}

	/// <summary>
	/// Loads an assembly (by alias, path or file beside the program); with read set its metadata
	/// goes to the engine. Returns 1, or 0 with the reason in ebuf.
	/// </summary>
	internal unsafe static int _LoadAssembly(sTelsalinInterfaces* sdyalog, char* file, int read, char* ebuf, ulong elen)
	{
		Exception e = null;
		string name = ResolveAssemblyAlias(new string(file));
		Assembly a = LoadSingleAssembly(name, ref e);
		if (null == a && !System.IO.Path.IsPathRooted(name))
			a = LoadSingleAssembly(System.IO.Path.Combine(ExeFilePath(), name), ref e);
		if (null == a)
		{
			CopyString(e.Message, ebuf, (int)elen);
			return 0;
		}
		if (0 != read)
			ReadAssembly(sdyalog, a);
		return 1;
	}

	/// <summary>
	/// Converts an object (or, without one, the value in args) to the saved type: as it is when it
	/// already is one; arrays element by element; else (code 1, explicit) through op_Explicit,
	/// op_Implicit or IConvertible, (code 0, implicit) through op_Implicit only. Null when it does
	/// not convert.
	/// </summary>
	internal unsafe static tagGCHANDLE* _Cast(sTelsalinInterfaces* sdyalog, int code, tagGCHANDLE* type, tagGCHANDLE* obj, LOCALP* args)
	{
		try
		{
			Type target = (Type)GetSavedObject(type);
			object source = null != obj ? GetSavedObject(obj) : PockToObject(sdyalog, *(long*)args);
			if (null == source || target.IsInstanceOfType(source))
				return SaveObject(source);
			if (source is Array && target.IsArray)
				return SaveObject(CopyArray((Array)source, target.GetElementType()));
			Type st = source.GetType();
			List<MethodInfo> ops = new List<MethodInfo>();
			if (0 != code)
			{
				ops.AddRange(GetOpExplicits(st, target));
				ops.AddRange(GetOpExplicits(target, target));
			}
			ops.AddRange(GetOpImplicits(target));
			foreach (MethodInfo m in ops)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (1 == ps.Length && ps[0].ParameterType.IsAssignableFrom(st))
					return SaveObject(m.Invoke(null, new object[] { source }));
			}
			if (0 != code && source is IConvertible)
				return SaveObject(Convert.ChangeType(source, target));
		}
		catch (Exception e)
		{
			ReturnException(sdyalog, GetInnerException(e));
		}
		return null;
	}

	internal unsafe static Pocket* _ReadUnicodeFile(sTelsalinInterfaces* sdyalog, string file, int n)
	{
		char[] text = __ReadUnicodeFile(file, n);
		return null == text ? null : ObjectToPockCore(sdyalog, new string(text), 0, 0);
	}

	/// <summary>
	/// Orders n handles by their objects (IComparable), ascending when up is set.
	/// </summary>
	internal unsafe static int _SortRefArray(sTelsalinInterfaces* sdyalog, tagGCHANDLE** hs, ulong n, int up)
	{
		try
		{
			long[] handles = new long[n];
			object[] keys = new object[n];
			for (ulong i = 0; i < n; i++)
			{
				handles[i] = (long)hs[i];
				keys[i] = GetSavedObject(hs[i]);
			}
			Array.Sort(keys, handles, Comparer.Default);
			for (ulong i = 0; i < n; i++)
				hs[i] = (tagGCHANDLE*)handles[0 != up ? i : n - 1 - i];
		}
		catch (Exception e)
		{
			return ReturnException(sdyalog, GetInnerException(e));
		}
		return 0;
	}

	/// <summary>
	/// The delegate that holds an event's handlers (its backing field), or null when none.
	/// </summary>
	static Delegate EventDelegate(object o, string name)
	{
		for (Type t = o.GetType(); null != t; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (null != f && typeof(Delegate).IsAssignableFrom(f.FieldType))
				return (Delegate)f.GetValue(o);
		}
		return null;
	}

	/// <summary>
	/// The arguments in args for the event's handlers, and their Invoke method, as handles.
	/// </summary>
	internal unsafe static int _GetEventArgs(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args, tagGCHANDLE** iargs, tagGCHANDLE** imethod)
	{
		try
		{
			object o = GetSavedObject(handle);
			EventInfo ei = o.GetType().GetEvent(new string(name));
			MethodInfo invoke = ei.EventHandlerType.GetMethod("Invoke");
			*iargs = SaveObject(CoerceParameters(sdyalog, invoke, args));
			*imethod = SaveObject(invoke);
		}
		catch (Exception e)
		{
			return ReturnException(sdyalog, GetInnerException(e));
		}
		return 0;
	}

	/// <summary>
	/// Raises an event of the object with the arguments in args.
	/// </summary>
	internal unsafe static int _RaiseEvent(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args)
	{
		object o = GetSavedObject(handle);
		Delegate d;
		try
		{
			d = EventDelegate(o, new string(name));
		}
		catch (Exception e)
		{
			return ReturnException(sdyalog, e);
		}
		if (null == d)
			return 0;
		tagGCHANDLE* iargs;
		tagGCHANDLE* imethod;
		int rc = _GetEventArgs(sdyalog, handle, name, args, &iargs, &imethod);
		if (0 != rc)
			return rc;
		tagGCHANDLE* target = SaveObject(d);
		tagGCHANDLE* result = null;
		rc = CallEvent(sdyalog, target, iargs, imethod, &result);
		DestroyHandle(target);
		if (null != result)
			DestroyHandle(result);
		return rc;
	}

	/// <summary>
	/// Section n of the .NET stack into lp; returns the number of sections.
	/// </summary>
	internal unsafe static int _GetNthStackSection(sTelsalinInterfaces* sdyalog, LOCALP* lp, int n)
	{
		string[] st = GenerateStack();
		*(long*)lp = StringToPock(sdyalog, 0 <= n && n < st.Length ? st[n] : "");
		return st.Length;
	}

	/// <summary>
	/// A .NET thread for an APL thread: a background thread that stays until it is aborted; its
	/// handle goes into the thread map at offset 16.
	/// </summary>
	internal unsafe static int _CreateNetThread(sTelsalinInterfaces* sdyalog, void* map)
	{
		Thread t = new Thread(() => Thread.Sleep(Timeout.Infinite));
		t.IsBackground = true;
		t.Start();
		*(tagGCHANDLE**)((byte*)map + 16) = SaveObject(t);
		return 1;
	}

	/// <summary>
	/// Aborts the .NET thread of an APL thread (not the calling one); del releases the tie.
	/// </summary>
	internal unsafe static int _AbortNetThread(void* map, int del)
	{
		tagGCHANDLE** slot = (tagGCHANDLE**)((byte*)map + 16);
		Thread t = GetSavedObject(*slot) as Thread;
		if (null != t && t != Thread.CurrentThread && t.IsAlive)
			t.Abort();
		if (0 != del)
		{
			DestroyHandle(*slot);
			*slot = null;
		}
		return 1;
	}

	static unsafe string Utf8(byte* s)
	{
		int n = 0;
		while (0 != s[n]) n++;
		return PtrToStringUTF8(s, n);
	}

	/// <summary>
	/// Attaches APL function fn (run in instance idx) as the handler of event name; an empty fn
	/// detaches the handler attached before. The handlers are kept in events by name.
	/// </summary>
	internal unsafe static int _SetEventHandlerWeak(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable events, WEAK_REFERENCE space, WEAK_REFERENCE classdef, byte* name, byte* fn)
	{
		string eventName = Utf8(name), fnName = Utf8(fn);
		EventInfo ei = t.GetEvent(eventName);
		if (null == ei)
			return 0;
		Delegate old = events[eventName] as Delegate;
		if (null != old)
		{
			ei.RemoveEventHandler(o, old);
			events.Remove(eventName);
		}
		if (0 == fnName.Length)
			return 1;
		Type handlerType = ei.EventHandlerType;
		Type helper = GetDelegateType("TelsalinEvent_" + ((uint)handlerType.AssemblyQualifiedName.GetHashCode()).ToString("x8"), fnName, handlerType.GetMethod("Invoke"));
		TelsalinWeakReferences weaks = new TelsalinWeakReferences(*(ulong*)&space, *(ulong*)&classdef);
		object target = Activator.CreateInstance(helper, new object[] { (nint)sdyalog, (nint)0, 0, idx, fnName, o, weaks });
		Delegate d = Delegate.CreateDelegate(handlerType, target, helper.GetMethod("Invoke", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
		ei.AddEventHandler(o, d);
		events[eventName] = d;
		return 1;
	}

	/// <summary>
	/// The class tree: for the type and each base, a vector of the class followed by the
	/// interfaces it adds, as references.
	/// </summary>
	internal unsafe static int _GetClassTree(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp)
	{
		Type t = GetSavedType(GetSavedObject(handle), type);
		List<object[]> tree = new List<object[]>();
		for (; null != t; t = t.BaseType)
		{
			Type[] added = TypeDifference(null == t.BaseType ? new Type[0] : t.BaseType.GetInterfaces(), t.GetInterfaces());
			tree.Add(UnionTypes(new Type[] { t }, added));
		}
		*(long*)lp = ObjectToPock(sdyalog, tree.ToArray());
		return tree.Count;
	}

	internal unsafe static int _NetControlGetIUnknown(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, IUnknown** ptr)
	{
		try
		{
			*ptr = (IUnknown*)Marshal.GetIUnknownForObject(GetSavedObject(handle));
		}
		catch (Exception e)
		{
			*ptr = null;
			return ReturnException(sdyalog, e);
		}
		return 0;
	}

	/// <summary>
	/// A member's signature as APL shows it: result type, name and parameters.
	/// </summary>
	internal unsafe static int _GetMethodDisplayForm(sTelsalinInterfaces* sdyalog, GetMethodDisplayFormArgs* args)
	{
		MethodDisplayFormFields* f = (MethodDisplayFormFields*)args;
		object o = GetSavedObject(f->member);
		MemberInfo m = o is MemberInfo[] ? ((MemberInfo[])o)[f->index] : o as MemberInfo;
		StringBuilder sb = new StringBuilder();
		MethodBase mb = m as MethodBase;
		if (null != mb)
		{
			if (mb is MethodInfo)
				sb.Append(((MethodInfo)mb).ReturnType.Name).Append(' ');
			sb.Append(mb is ConstructorInfo ? mb.DeclaringType.Name : mb.Name).Append('(');
			ParameterInfo[] ps = mb.GetParameters();
			for (int i = 0; i < ps.Length; i++)
				sb.Append(i > 0 ? ", " : "").Append(ps[i].ParameterType.Name).Append(' ').Append(ps[i].Name);
			sb.Append(')');
		}
		else if (null != m)
			sb.Append(m.ToString());
		f->written = CopyString(sb.ToString(), f->buf, f->len);
		return f->written;
	}

	/// <summary>
	/// Disposes the objects of n handles; returns how many were disposable.
	/// </summary>
	internal unsafe static int _CallDispose(sTelsalinInterfaces* sdyalog, tagGCHANDLE** hs, ulong n)
	{
		int count = 0;
		try
		{
			for (ulong i = 0; i < n; i++)
			{
				IDisposable d = GetSavedObject(hs[i]) as IDisposable;
				if (null != d)
				{
					d.Dispose();
					count++;
				}
			}
		}
		catch (Exception e)
		{
			ReturnException(sdyalog, GetInnerException(e));
		}
		return count;
	}

	/// <summary>
	/// Every item the enumerator gives, as one array in lp; returns 0 or the APL error number.
	/// </summary>
	internal unsafe static int _EnumeratorGetAll(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp)
	{
		int err = 0;
		Array all = _EnumeratorGetAll(sdyalog, handle, &err);
		if (0 == err)
			*(long*)lp = ObjectToPock(sdyalog, all);
		return err;
	}
}
