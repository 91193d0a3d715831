using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Telsalin.Interop;

/// <summary>
/// The fields of tagDYALOGWORKSPACEINFO: the assembly the compiler asks the bridge to write.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct WorkspaceInfoFields
{
	public char* assemblyName;
	public char* outputFile;
	public char* sourceFile;
	public char* commandLine;
	/// <summary>
	/// The workspace embedded in the assembly (BinaryAttribute).
	/// </summary>
	public byte* image;
	public long length;
	public int debug;
	public int isolation;
}

/// <summary>
/// The one dynamic assembly that holds the delegate classes made for APL functions.
/// </summary>
internal static class TelsalinDelegateAssembly
{
	static AssemblyBuilder assembly;

	internal static AssemblyBuilder GetAssembly()
	{
		lock (typeof(TelsalinDelegateAssembly))
		{
			if (null == assembly)
			{
				AssemblyName n = new AssemblyName("Telsalin APL Delegates Assembly");
				assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(n, AssemblyBuilderAccess.Run);
			}
			return assembly;
		}
	}
}

namespace Telsalin
{
	/// <summary>
	/// The emitter's side of a workspace: the assembly being written for the APL classes.
	/// </summary>
	public unsafe partial class TelsalinWorkspace
	{
		/// <summary>
		/// The classes of this workspace by full name, so that members can use classes not built yet.
		/// </summary>
		internal Dictionary<string, TelsalinNamespace> _NamespaceDictionary;
		internal AssemblyBuilder _AssemblyBuilder;
		internal ModuleBuilder _ModuleBuilder;
		internal string _AssemblyName;
		internal string _OutputFile;
		internal int _Debug;
		internal long _ptrs;

		internal TelsalinWorkspace(sTelsalinInterfaces* sdyalog, tagDYALOGWORKSPACEINFO* info, long ptrs)
		{
			WorkspaceInfoFields* f = (WorkspaceInfoFields*)info;
			this.sdyalog = sdyalog;
			_ptrs = ptrs;
			_AssemblyName = new string(f->assemblyName);
			_OutputFile = Path.GetFullPath(new string(f->outputFile));
			_Debug = f->debug;
			_NamespaceDictionary = new Dictionary<string, TelsalinNamespace>();
			AssemblyName name = new AssemblyName(_AssemblyName);
			_AssemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.RunAndSave, Path.GetDirectoryName(_OutputFile));
			_ModuleBuilder = _AssemblyBuilder.DefineDynamicModule(_AssemblyName, Path.GetFileName(_OutputFile));
			byte[] ws = new byte[f->length];
			Marshal.Copy((IntPtr)f->image, ws, 0, ws.Length);
			SetAttribute(typeof(BinaryAttribute), typeof(byte[]), ws);
			if (null != f->sourceFile)
				SetAttribute(typeof(TelsalinSourceFileAttribute), typeof(string), new string(f->sourceFile));
			if (null != f->commandLine)
				SetAttribute(typeof(TelsalinCommandLineAttribute), typeof(string), new string(f->commandLine));
			SetAttribute(typeof(TelsalinDebugAttribute), typeof(int), f->debug);
			SetAttribute(typeof(TelsalinIsolationAttribute), typeof(int), f->isolation);
		}

		void SetAttribute(Type attribute, Type arg, object value)
		{
			_AssemblyBuilder.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(new Type[] { arg }), new object[] { value }));
		}

		/// <summary>
		/// A top-level class of the workspace.
		/// </summary>
		internal object AddNamespace(LOCALP* cls, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* asms, uint flags)
		{
			TelsalinNamespace ns = new TelsalinNamespace(this, null, id, new string(name), @base, ints, asms, flags);
			_NamespaceDictionary[ns._FullName] = ns;
			return ns;
		}

		/// <summary>
		/// Builds the classes not yet built and writes the assembly (with the Win32 resource file,
		/// when one is given); returns a handle to the assembly.
		/// </summary>
		internal tagGCHANDLE* FinalizeWorkspace(char* name, char* resource, char* wsid)
		{
			foreach (TelsalinNamespace ns in _NamespaceDictionary.Values)
				ns.CreateType();
			if (null != resource && File.Exists(new string(resource)))
				_AssemblyBuilder.DefineUnmanagedResource(new string(resource));
			_AssemblyBuilder.Save(Path.GetFileName(_OutputFile));
			return Module1.SaveObject(_AssemblyBuilder);
		}
	}

	/// <summary>
	/// One APL class being emitted as a .NET class whose members forward to the APL class through
	/// ToTelsalin, like the generated classes: a static ToTelsalin made by the type initializer, an
	/// instance handle from InstanceCreate, methods that Call the APL functions, properties that
	/// get and set the APL fields, events with backing fields the engine raises.
	/// </summary>
	internal unsafe class TelsalinNamespace
	{
		readonly sTelsalinInterfaces* sdyalog;
		readonly TelsalinWorkspace workspace;
		readonly AssemblyCache cache;
		internal TypeBuilder _TypeBuilder;
		internal string _FullName;
		readonly List<TelsalinNamespace> nested = new List<TelsalinNamespace>();
		FieldBuilder staticLink, instanceLink, handle;
		bool hasConstructor;
		Type created;

		/// <summary>
		/// Only reads definitions (for override checks): no class is built.
		/// </summary>
		public TelsalinNamespace(sTelsalinInterfaces* sdyalog, tagGCHANDLE* asmCache)
		{
			this.sdyalog = sdyalog;
			cache = Module1.GetSavedObject(asmCache) as AssemblyCache;
		}

		internal TelsalinNamespace(TelsalinWorkspace ws, TelsalinNamespace parent, int id, string name, char* @base, char* ints, tagGCHANDLE* asms, uint flags)
		{
			workspace = ws;
			sdyalog = ws.sdyalog;
			cache = Module1.GetSavedObject(asms) as AssemblyCache;
			Type baseType = (null == @base || 0 == *@base) ? typeof(object) : ResolveType(new string(@base));
			List<Type> interfaces = new List<Type>();
			if (null != ints)
				foreach (string i in new string(ints).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					interfaces.Add(ResolveType(i.Trim()));
			if (null == parent)
			{
				_TypeBuilder = ws._ModuleBuilder.DefineType(name, TypeAttributes.Public | TypeAttributes.Class, baseType, interfaces.ToArray());
				_FullName = name;
			}
			else
			{
				_TypeBuilder = parent._TypeBuilder.DefineNestedType(name, TypeAttributes.NestedPublic | TypeAttributes.Class, baseType, interfaces.ToArray());
				_FullName = parent._FullName + "+" + name;
			}
			staticLink = _TypeBuilder.DefineField("$ToTelsalinStatic", typeof(ToTelsalin), FieldAttributes.Private | FieldAttributes.Static);
			instanceLink = _TypeBuilder.DefineField("$ToTelsalinInstance", typeof(ToTelsalin), FieldAttributes.Private);
			handle = _TypeBuilder.DefineField("$handle", typeof(int), FieldAttributes.Private);
		}

		internal object AddNamespace(LOCALP* cls, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* asms, uint flags)
		{
			TelsalinNamespace ns = new TelsalinNamespace(workspace, this, id, new string(name), @base, ints, asms, flags);
			nested.Add(ns);
			workspace._NamespaceDictionary[ns._FullName] = ns;
			return ns;
		}

		/// <summary>
		/// A type by name: a class of this workspace, else through the namespace's assemblies,
		/// else the runtime's; "[]" makes an array and "void" is void.
		/// </summary>
		internal Type ResolveType(string name)
		{
			if (name.EndsWith("[]"))
				return ResolveType(name.Substring(0, name.Length - 2)).MakeArrayType();
			if ("void" == name || 0 == name.Length)
				return typeof(void);
			TelsalinNamespace ns;
			if (null != workspace && workspace._NamespaceDictionary.TryGetValue(name, out ns))
				return ns._TypeBuilder;
			Type t = null == cache ? null : cache.GetType(name);
			if (null == t)
				t = Type.GetType(name) ?? Module1.GetTypeFromCurrentDomain(name);
			if (null == t)
				throw new TypeLoadException("Type " + name + " not found");
			return t;
		}

		/// <summary>
		/// A type given in a definition: a .NET reference to a Type, or a name.
		/// </summary>
		Type TypeOf(Pocket* p)
		{
			if (Module1.PockKind(p) == POCKTYPES.internalTYPEXTRNID)
				return (Type)Module1.PockReference(p);
			return ResolveType(Module1.PockToString(p));
		}

		static Pocket* Item(Pocket* p, int i)
		{
			return Module1.ElementPocket(p, i);
		}

		/// <summary>
		/// The definitions in Fn: a vector of (name; result type; vector of parameter types; vector
		/// of parameter names; MethodAttributes). A result type that is empty is void; Static marks
		/// a shared function and RTSpecialName a constructor.
		/// </summary>
		public FunctionDefinition[] GetFunctionDefinitions(LOCALP* Fn)
		{
			Pocket* list = *(Pocket**)Fn;
			FunctionDefinition[] all = new FunctionDefinition[0];
			for (int i = 0; i < Module1.PockCount(list); i++)
			{
				Pocket* d = Item(list, i);
				FunctionDefinition def = new FunctionDefinition();
				def.Name = Module1.PockToString(Item(d, 0));
				def.ReturnType = TypeOf(Item(d, 1));
				Pocket* types = Item(d, 2);
				Pocket* names = Item(d, 3);
				def.ArgTypes = new Type[Module1.PockCount(types)];
				def.ArgNames = new string[def.ArgTypes.Length];
				for (int k = 0; k < def.ArgTypes.Length; k++)
				{
					def.ArgTypes[k] = TypeOf(Item(types, k));
					def.ArgNames[k] = Module1.PockToString(Item(names, k));
				}
				def.atts = (MethodAttributes)Module1.ElementAsLong(Item(d, 4), 0);
				all = def.Append(all);
			}
			return all;
		}

		/// <summary>
		/// Loads the ToTelsalin and the handle for a field access: the instance's, or 0 (the class)
		/// for a shared member.
		/// </summary>
		void EmitTarget(ILGenerator il, bool shared)
		{
			il.Emit(OpCodes.Ldsfld, staticLink);
			if (shared)
			{
				il.Emit(OpCodes.Ldc_I4_0);
				return;
			}
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, handle);
		}

		/// <summary>
		/// Emits ToTelsalin.Call(fn, null, handle, n, args, result type, false): no argument, the
		/// one argument boxed, or an object[] of them; leaves the result as ret (nothing for void).
		/// </summary>
		void EmitCall(ILGenerator il, string fn, Type[] args, Type ret, bool shared, int first)
		{
			MethodInfo getType = typeof(Type).GetMethod("GetTypeFromHandle");
			il.Emit(OpCodes.Ldsfld, staticLink);
			il.Emit(OpCodes.Ldstr, fn);
			il.Emit(OpCodes.Ldnull);
			if (shared)
				il.Emit(OpCodes.Ldc_I4_0);
			else
			{
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldfld, handle);
			}
			il.Emit(OpCodes.Ldc_I4, args.Length);
			if (0 == args.Length)
				il.Emit(OpCodes.Ldnull);
			else if (1 == args.Length)
			{
				il.Emit(OpCodes.Ldarg, first);
				if (args[0].IsValueType) il.Emit(OpCodes.Box, args[0]);
			}
			else
			{
				il.Emit(OpCodes.Ldc_I4, args.Length);
				il.Emit(OpCodes.Newarr, typeof(object));
				for (int i = 0; i < args.Length; i++)
				{
					il.Emit(OpCodes.Dup);
					il.Emit(OpCodes.Ldc_I4, i);
					il.Emit(OpCodes.Ldarg, first + i);
					if (args[i].IsValueType) il.Emit(OpCodes.Box, args[i]);
					il.Emit(OpCodes.Stelem_Ref);
				}
			}
			if (typeof(void) == ret)
				il.Emit(OpCodes.Ldnull);
			else
			{
				il.Emit(OpCodes.Ldtoken, ret);
				il.Emit(OpCodes.Call, getType);
			}
			il.Emit(OpCodes.Ldc_I4_0);
			il.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("Call"));
			if (typeof(void) == ret)
				il.Emit(OpCodes.Pop);
			else if (ret.IsValueType)
				il.Emit(OpCodes.Unbox_Any, ret);
			else
				il.Emit(OpCodes.Castclass, ret);
		}

		/// <summary>
		/// The base class method a function overrides, or null.
		/// </summary>
		MethodInfo Overridden(FunctionDefinition def)
		{
			Type b = _TypeBuilder.BaseType;
			if (b is TypeBuilder || Array.Exists(def.ArgTypes, a => a is TypeBuilder))
				return null;
			MethodInfo m = b.GetMethod(def.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, def.ArgTypes, null);
			return (null != m && m.IsVirtual && !m.IsFinal && m.ReturnType == def.ReturnType) ? m : null;
		}

		/// <summary>
		/// A constructor: the base class's parameterless constructor (or the one with the same
		/// parameters), the instance made in the APL class, then the APL constructor function run
		/// with the arguments.
		/// </summary>
		void EmitConstructor(FunctionDefinition def)
		{
			Type[] args = null == def ? Type.EmptyTypes : def.ArgTypes;
			ConstructorBuilder cb = _TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, args);
			ILGenerator il = cb.GetILGenerator();
			Type b = _TypeBuilder.BaseType;
			ConstructorInfo bc = b is TypeBuilder ? null : b.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			il.Emit(OpCodes.Ldarg_0);
			if (null == bc && !(b is TypeBuilder))
			{
				bc = b.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
				for (int i = 0; i < args.Length; i++)
					il.Emit(OpCodes.Ldarg, i + 1);
			}
			if (b is TypeBuilder)
				bc = TypeBuilder.GetConstructor(b, ((TypeBuilder)b).GetConstructor(Type.EmptyTypes));
			if (null == bc)
				throw new MissingMethodException("No constructor of " + b.FullName + " takes the arguments of " + _FullName + "'s constructor");
			il.Emit(OpCodes.Call, bc);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldsfld, staticLink);
			il.Emit(OpCodes.Stfld, instanceLink);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldsfld, staticLink);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldnull);
			il.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("InstanceCreate"));
			il.Emit(OpCodes.Stfld, handle);
			// The engine runs a niladic constructor when it makes the instance.
			if (null != def && args.Length > 0)
				EmitCall(il, def.Name, args, typeof(void), false, 1);
			il.Emit(OpCodes.Ret);
			hasConstructor = true;
		}

		public int EmitFunctionOverloads(Dictionary<string, TelsalinNamespace> dict, LOCALP* Fn)
		{
			foreach (FunctionDefinition def in GetFunctionDefinitions(Fn))
			{
				if (0 != (def.atts & MethodAttributes.RTSpecialName))
				{
					EmitConstructor(def);
					continue;
				}
				bool shared = 0 != (def.atts & MethodAttributes.Static);
				MethodInfo over = shared ? null : Overridden(def);
				// A method that implements an interface of the class is virtual.
				bool implements = !shared && Array.Exists(_TypeBuilder.GetInterfaces(), i => !(i is TypeBuilder) && null != i.GetMethod(def.Name, def.ArgTypes));
				MethodAttributes atts = shared ? MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig
					: null != over ? (over.Attributes & MethodAttributes.MemberAccessMask) | MethodAttributes.Virtual | MethodAttributes.HideBySig
					: MethodAttributes.Public | MethodAttributes.HideBySig | (implements ? MethodAttributes.Virtual | MethodAttributes.NewSlot : 0);
				MethodBuilder mb = _TypeBuilder.DefineMethod(def.Name, atts, def.ReturnType, def.ArgTypes);
				for (int i = 0; i < def.ArgNames.Length; i++)
					mb.DefineParameter(i + 1, ParameterAttributes.None, def.ArgNames[i]);
				ILGenerator il = mb.GetILGenerator();
				EmitCall(il, def.Name, def.ArgTypes, def.ReturnType, shared, shared ? 0 : 1);
				il.Emit(OpCodes.Ret);
				if (null != over)
					EmitBaseCall(over, def);
			}
			return 1;
		}

		/// <summary>
		/// __base_Name: calls the base class's implementation of an overridden method (not
		/// virtually), for the APL code's ⎕BASE.Name.
		/// </summary>
		void EmitBaseCall(MethodInfo over, FunctionDefinition def)
		{
			MethodBuilder mb = _TypeBuilder.DefineMethod("__base_" + def.Name, MethodAttributes.Public | MethodAttributes.HideBySig, def.ReturnType, def.ArgTypes);
			ILGenerator il = mb.GetILGenerator();
			for (int i = 0; i <= def.ArgTypes.Length; i++)
				il.Emit(OpCodes.Ldarg, i);
			il.Emit(OpCodes.Call, over);
			il.Emit(OpCodes.Ret);
		}

		/// <summary>
		/// An APL field as a property of the same name and type (fld is (name; type)) whose
		/// accessors get and set the field in the workspace; flags bit 1 marks a shared field.
		/// </summary>
		public int EmitField(Dictionary<string, TelsalinNamespace> dict, LOCALP* fld, ulong flags)
		{
			Pocket* p = *(Pocket**)fld;
			string name = Module1.PockToString(Item(p, 0));
			Type t = TypeOf(Item(p, 1));
			bool shared = 0 != (flags & 1);
			MethodAttributes atts = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | (shared ? MethodAttributes.Static : 0);
			MethodInfo getType = typeof(Type).GetMethod("GetTypeFromHandle");
			PropertyBuilder pb = _TypeBuilder.DefineProperty(name, PropertyAttributes.None, t, null);
			MethodBuilder get = _TypeBuilder.DefineMethod("get_" + name, atts, t, Type.EmptyTypes);
			ILGenerator il = get.GetILGenerator();
			EmitTarget(il, shared);
			il.Emit(OpCodes.Ldstr, name);
			il.Emit(OpCodes.Ldtoken, t);
			il.Emit(OpCodes.Call, getType);
			il.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("GetTriggeredField"));
			il.Emit(t.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, t);
			il.Emit(OpCodes.Ret);
			MethodBuilder set = _TypeBuilder.DefineMethod("set_" + name, atts, typeof(void), new Type[] { t });
			il = set.GetILGenerator();
			EmitTarget(il, shared);
			il.Emit(OpCodes.Ldstr, name);
			il.Emit(OpCodes.Ldarg, shared ? 0 : 1);
			if (t.IsValueType) il.Emit(OpCodes.Box, t);
			il.Emit(OpCodes.Ldtoken, t);
			il.Emit(OpCodes.Call, getType);
			il.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("SetTriggeredField"));
			il.Emit(OpCodes.Ret);
			pb.SetGetMethod(get);
			pb.SetSetMethod(set);
			return 1;
		}

		/// <summary>
		/// An event (evt is (name; delegate type)) with a backing field of the same name, which is
		/// what the engine raises.
		/// </summary>
		public int EmitEvent(Dictionary<string, TelsalinNamespace> dict, LOCALP* evt)
		{
			Pocket* p = *(Pocket**)evt;
			string name = Module1.PockToString(Item(p, 0));
			Type t = TypeOf(Item(p, 1));
			FieldBuilder field = _TypeBuilder.DefineField(name, t, FieldAttributes.Private);
			EventBuilder eb = _TypeBuilder.DefineEvent(name, EventAttributes.None, t);
			eb.SetAddOnMethod(EmitAccessor("add_" + name, field, typeof(Delegate).GetMethod("Combine", new Type[] { typeof(Delegate), typeof(Delegate) })));
			eb.SetRemoveOnMethod(EmitAccessor("remove_" + name, field, typeof(Delegate).GetMethod("Remove", new Type[] { typeof(Delegate), typeof(Delegate) })));
			return 1;
		}

		MethodBuilder EmitAccessor(string name, FieldBuilder field, MethodInfo combine)
		{
			MethodBuilder mb = _TypeBuilder.DefineMethod(name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, typeof(void), new Type[] { field.FieldType });
			ILGenerator il = mb.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, field);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Call, combine);
			il.Emit(OpCodes.Castclass, field.FieldType);
			il.Emit(OpCodes.Stfld, field);
			il.Emit(OpCodes.Ret);
			return mb;
		}

		/// <summary>
		/// Ends the class: a parameterless constructor when none was given, and the type
		/// initializer that makes the ToTelsalin for the class; then builds it.
		/// </summary>
		public int FinalizeNamespace(LOCALP* Class)
		{
			CreateType();
			return 1;
		}

		internal Type CreateType()
		{
			if (null != created)
				return created;
			if (!hasConstructor)
				EmitConstructor(null);
			ILGenerator il = _TypeBuilder.DefineTypeInitializer().GetILGenerator();
			il.Emit(OpCodes.Call, typeof(Assembly).GetMethod("GetExecutingAssembly"));
			il.Emit(OpCodes.Ldstr, workspace._AssemblyName);
			il.Emit(OpCodes.Ldstr, _FullName.Replace('+', '.'));
			il.Emit(OpCodes.Ldc_I4, workspace._Debug);
			il.Emit(OpCodes.Ldtoken, _TypeBuilder);
			il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
			il.Emit(OpCodes.Ldnull);
			il.Emit(OpCodes.Ldnull);
			il.Emit(OpCodes.Ldnull);
			il.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new Type[] { typeof(Assembly), typeof(string), typeof(string), typeof(int), typeof(Type), typeof(string), typeof(string), typeof(TelsalinInterpreter) }));
			il.Emit(OpCodes.Stsfld, staticLink);
			il.Emit(OpCodes.Ret);
			created = _TypeBuilder.CreateType();
			foreach (TelsalinNamespace ns in nested)
				ns.CreateType();
			return created;
		}
	}
}
