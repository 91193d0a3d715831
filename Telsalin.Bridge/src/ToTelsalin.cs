/*
 * Connects a .NET assembly to the native Telsalin APL engine through calls on Module1. One path,
 * _ToTelsalin, picks an isolation level, loads a cached engine library and gets an interface
 * block. That block is either borrowed from a host interpreter or allocated here. The path then
 * finds the workspace bytes, embedded in an attribute or in a .dws file beside the assembly, and
 * hands them to Load. The IntPtr constructors instead wrap a block supplied by the caller and
 * never free it. Instance creation, field access and calls then pass sdyalog and idx_class to the
 * engine. Teardown releases weak references first and frees the block only when bFree_sdyalog
 * marks it as owned.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using System.Configuration;
using System.Runtime.ExceptionServices;

using Telsalin;


public partial class ToTelsalin : INamespaceDisposer, IDisposable
{

	/// <summary>
	/// Native interface block used by every engine call; it belongs to this object only while
	/// bFree_sdyalog is true, otherwise a host interpreter or the constructor's caller owns it.
	/// </summary>
	protected unsafe sTelsalinInterfaces *sdyalog;
	unsafe HINSTANCE__ *_hTelsalin;
	int idx_class;
	int debug;
	string _AssemblyName;
	tagISOLATION _isolation;
	public static System.Int64 CreateCount = 0;
	public static System.Int64 DisposeCount = 0;

	nint _ptrs;
	TelsalinWeakReferences _weaks;
	TelsalinInterpreter _interpreter;
	public bool bFree_sdyalog;

	public unsafe void Free_sdyalog()
	{
		// Borrowed blocks are left alone; nulling the pointer after freeing makes a repeated call,
		// for example from both Dispose and the finalize path, do nothing.
		if (bFree_sdyalog)
		{
			if (this.sdyalog != null)
			{
				Module1.ProcessFree(this.sdyalog);
				this.sdyalog  = null;
			}
		}

	}
	private unsafe void Destroy()
	{
		if (_weaks != null)
		{
			// Weak references are released while sdyalog is still valid, because Free_sdyalog may
			// null it next.
			_weaks.Destroy(sdyalog);
		}
		Free_sdyalog();
	}
	private void OnFinalize()
	{
		this.Destroy();
	}

    public void unload_domain(Object sender, EventArgs e)
    {
		DisposeOfNamespace();
    }

    public virtual unsafe void DisposeOfNamespace()
	{
		char* pAssNameBuf;
		char* pAppDomainBuf;

		// A null sdyalog means the block was already freed, so there is no engine left to notify.
		if (this.sdyalog != null)
		{
			// The assembly and domain names are copied to native buffers that live only for the
			// synchronous unload call and are freed right after it.
			pAssNameBuf = Module1.StringToHGlobal(_AssemblyName);
			pAppDomainBuf = Module1.StringToHGlobal(AppDomain.CurrentDomain.FriendlyName);

			Module1.SyncUnloadDomain(sdyalog, pAppDomainBuf, pAssNameBuf, AppDomain.CurrentDomain.Id);
			Module1.FreeHGlobal(pAssNameBuf); 
			Module1.FreeHGlobal(pAppDomainBuf);
		}

	}
	public static string GetSourceFileAttribute(Assembly ass )
	{
		object[] attrs;
		Type type;
		type = typeof(TelsalinSourceFileAttribute);
		attrs = ass.GetCustomAttributes(type, false);
		// Exactly one attribute is required; any other count returns null, unlike
		// GetCommandLineAttribute, which returns an empty string.
		if (1 == attrs.Length)
		{
			return ((TelsalinSourceFileAttribute) attrs[0]).file;
		}
		return null;
	}

	public static string GetCommandLineAttribute(Assembly ass )
	{
		object[] attrs; 
		Type type;
		type = typeof(TelsalinCommandLineAttribute);
		attrs = ass.GetCustomAttributes(type, false);
		if (1 == attrs.Length)
		{
			return ((TelsalinCommandLineAttribute) attrs[0]).cmdLine;
		}
		return "";
	}


	public static tagISOLATION GetIsolationAttribute(Assembly ass)
	{
		object[] attrs;
		Type type;
		type = typeof(TelsalinIsolationAttribute);
		attrs = ass.GetCustomAttributes(type, false);
		if (1 == attrs.Length)
		{
			return ((TelsalinIsolationAttribute) attrs[0]).isolation;
		}
		return tagISOLATION._ProcessIsolation;
	}


	public static tagISOLATION GetIsolationSetting(Assembly ass)
	{
		tagISOLATION r;
		tagISOLATION isol;
		string iso;

		// The setting is matched case-insensitively; a missing key (null) or an unknown value
		// matches no branch and leaves process isolation.
		iso = ConfigurationSettings.AppSettings["TelsalinIsolationMode"];
		r = tagISOLATION._ProcessIsolation;
		
		if (0 == string.Compare(iso, "TelsalinIsolationAssembly", true))
		{
			r = tagISOLATION._AssemblyIsolation;
		}
		else if (0 == string.Compare(iso, "TelsalinIsolationApplication", true))
		{
			r = tagISOLATION._ApplicationIsolation;
		}
		else if (0 == string.Compare(iso, "TelsalinIsolationProcess", true))
		{
			r = tagISOLATION._ProcessIsolation;
		}
		else if (0 == string.Compare(iso, "TelsalinIsolationLocal", true))
		{
			r = tagISOLATION._LocalIsolation;
		}

		isol = GetIsolationAttribute(ass);
		
		// The larger enum value of the configured mode and the assembly attribute wins, so neither
		// source can lower the level the other asks for.
		return (isol > r) ? isol : r;
	}

	public unsafe int _ToTelsalin(Assembly ass, string assName, string wsName, int dbg, Type type, TelsalinInterpreter Interpreter)
	{
		unsafe
		{
			IntPtr ip;
		
			string src;
			string uri;
		
			HINSTANCE__* hLoadedTelsalin;

			string error_value = null;
			void *_sdyalog;

			// A dbg of 0 gives intel=1, and any nonzero dbg gives 0.
			int intel = ((0 == dbg) ? 1 : 0);
			Module1.SelectEngineFlavour(64, intel, 1); // 64 bit UNICODE

			error_value = null;
			this._isolation = GetIsolationSetting(ass);
			this._interpreter = Interpreter;
			this.debug = dbg;
		
			if (String.IsNullOrEmpty(assName))
			{
				throw new TelsalinLoadException("Assembly name was null or empty.");
			}
			this._AssemblyName = assName;

			// On failure error_value collects the reason, which is appended to the load exception
			// thrown when the handle is null.
			hLoadedTelsalin = Module1.LoadCachedLibrary(_isolation, debug, ass, GetSourceFileAttribute(ass), Interpreter, ref error_value);
			
			this._hTelsalin = hLoadedTelsalin;
			if (null !=  hLoadedTelsalin)
			{
				// A host interpreter lends its block, so this object must not free it; without
				// one, the object registers for domain-unload disposal and allocates a block it
				// owns.
				if (null != Interpreter)
				{
					ip = Interpreter.sdyalog;
					this.sdyalog = (sTelsalinInterfaces *) ip.ToPointer();
					this.bFree_sdyalog = false;
				}
				else 
				{
					AppDomainThunks.AddNamespaceToDisposeList(this);
					_sdyalog = Module1.AllocAndInitSTelsalinForDLL(_hTelsalin, null);
					this.sdyalog = (sTelsalinInterfaces *)_sdyalog;
					this.bFree_sdyalog = true;
				}
			
				try
				{
					// Get Workspace binary
					src = GetSourceFileAttribute(ass);
					// The workspace name is the source file's name without its directory, for
					// example "C:\src\Calc.dws" gives "Calc.dws", or the assembly's simple name
					// when the attribute is absent.
					if( null != src)
					{
						uri = Path.GetFileName(src);
					}
					else
					{
						uri = ass.GetName().Name;
					}
					GetWorkspace(ass, type, wsName, uri, Interpreter);
				}
				catch (System.Exception e)
				{
					// The library is released only when this object loaded it on its own (local
					// isolation); a host interpreter or a shared engine keeps running. The block
					// allocated above is freed, so the registered disposer does nothing later.
					if (null == Interpreter)
					{
						if (tagISOLATION._LocalIsolation == _isolation)
							Module1.FreeLibrary(_hTelsalin);
						this._hTelsalin = null;
						Free_sdyalog();
					}
					throw e;
				}

				// idx_class is not assigned in this method; the constructor treats a result of 0
				// as failure and skips the init and cctor calls.
				return this.idx_class;
			}
			else
			{
				throw new TelsalinLoadException("Could not load Telsalin APL engine. " + error_value);
			}

		}
	}

	
	/// <summary>
	/// Wraps a block the caller already owns; bFree_sdyalog stays false, so Destroy never frees it.
	/// </summary>
	public unsafe ToTelsalin(IntPtr sd, IntPtr ptrs,   int _idx_class, int dbg) 
	{
		this.idx_class = _idx_class;
		this._ptrs = ptrs;
		this.debug = dbg;
		unsafe
		{
			this.sdyalog = (sTelsalinInterfaces *) sd.ToPointer();
		}
		this.bFree_sdyalog = false;
	}

	
	public unsafe ToTelsalin(IntPtr sd, IntPtr ptrs,  int _idx_class, int dbg, Object weaks) 
	{
		this.idx_class = _idx_class;
		this._ptrs = ptrs;
		// Any object that is not a TelsalinWeakReferences leaves _weaks null, so Destroy skips the
		// weak-reference release.
		this._weaks = weaks as TelsalinWeakReferences;
		this.debug = dbg;
		unsafe
		{
			this.sdyalog = (sTelsalinInterfaces *) (void *) sd;
		}
		this.bFree_sdyalog = false;
	}

	public ToTelsalin(Assembly ass, string assName ,string wsName, int dbg, Type t, string cctor, string init, TelsalinInterpreter Interpreter)
	{

		if (0 != _ToTelsalin(ass, assName, wsName, dbg, t, Interpreter))
		{
			// The init function runs before the cctor function, both against the class index.
			if (null != init)
			{
				Call(init, null, this.idx_class, 0, null, null, false);
			}
			if (null != cctor) 
			{
				Call(cctor, null, this.idx_class, 0, null, null, false);
			}
		}
	}

	public void GetWorkspace(Assembly ass, Type type, string name, string WS, TelsalinInterpreter Interpreter) 
	{
		Type typeBinAttr;
		object[] attrs;
		String path;
		FileStream f;
		byte[] bytes;

		typeBinAttr = typeof( BinaryAttribute );
		attrs = ass.GetCustomAttributes(typeBinAttr, false);
		if (1 == attrs.Length)
		{
			Load(((BinaryAttribute) attrs[0])._ws, ass, type, name, WS, Interpreter);
		}
		else
		{
			path = ass.CodeBase;
			// replace extension
			path = Path.ChangeExtension(path, ".dws");
	    
			if (path.StartsWith("file:///"))
			{
				path = new Uri(path).LocalPath;
			}
			f = File.OpenRead(path);
			
			// The buffer is sized to the whole file, whose length is cast to int.
			bytes = new byte[f.Length];
			f.Read(bytes, 0, (int)f.Length);
			f.Close();
			Load(bytes, ass, type, name, WS, Interpreter);
		}
	}
	public void InitializeInstanceField(Object obj, Type t, String fname)
	{
		Object[] attrs;
		FieldInfo fi;
		Object value;

		Type typeBinAttr;
		MemoryStream memStream;
		BinaryFormatter deserializer;

		typeBinAttr = typeof(InitialFieldValue);
		// DeclaredOnly restricts the lookup to fields declared on t itself, not inherited ones.
		fi = t.GetField(fname, BindingFlags.NonPublic | 
			BindingFlags.Public | 
			BindingFlags.Instance | 
			BindingFlags.DeclaredOnly);

		try {
			attrs = fi.GetCustomAttributes(typeBinAttr, false);
		
			if(1 == attrs.Length) 
			{
				byte[] initValue = ((InitialFieldValue) attrs[0])._bytes;
				deserializer = new BinaryFormatter();
				memStream = new MemoryStream(initValue);
				value = deserializer.Deserialize(memStream);

				// The field is written only when exactly one InitialFieldValue attribute is
				// present; otherwise it keeps its current value.
				fi.SetValue(obj, value);

			}

		} catch(Exception e) {
			// Any failure here, including a field that does not exist, surfaces as a
			// TelsalinInitFieldException carrying the field name.
			throw new TelsalinInitFieldException("The field " + fname + " could not be initialized", e);
		}

	}

	public unsafe Object GetTriggeredField(int idx, string FieldName, Type FieldType)
	{

		// Reads pass null as the value to SyncAccessField, while SetTriggeredField passes the new
		// value through the same call.
		return Module1.SyncAccessField( this.sdyalog, idx, this.idx_class, FieldName, null,  FieldType);

	}
 		
	public unsafe void SetTriggeredField(int idx, String FieldName, object Value, Type FieldType) 
	{
		unsafe
		{
			Module1.SyncAccessField(this.sdyalog,  idx, this.idx_class, FieldName, Value, FieldType);
		}
	}


	public void InitializeSharedField(Type t, String fname)
	{
		Object[] attrs;
		FieldInfo fi;
		Object value;
		Type typeBinAttr;
		MemoryStream memStream;
		BinaryFormatter deserializer;

		typeBinAttr = typeof(InitialFieldValue);
		// Unlike InitializeInstanceField, failures here, including a field that is not found,
		// propagate unwrapped.
		fi = t.GetField(fname, BindingFlags.Static | 
			BindingFlags.Public | 
			BindingFlags.NonPublic |
			BindingFlags.DeclaredOnly);
		attrs = fi.GetCustomAttributes(typeBinAttr, false);
		
		if(1 == attrs.Length) 
		{
			byte[] initValue = ((InitialFieldValue) attrs[0])._bytes;
			deserializer = new BinaryFormatter();
			memStream = new MemoryStream(initValue);
			value = deserializer.Deserialize(memStream);

			fi.SetValue(null, value);

		}

	}

	public  unsafe Int32 InstanceCreate(Object inst, String init)
	{
		unsafe {
			Int32 localIndex;
			TelsalinInterpreter I;

			if (null == this)
			{
				throw new TelsalinLoadException("Telsalin APL engine was not loaded");
			}

			// The managed instance reaches the engine only through a weak handle; a returned index
			// of 0 signals failure.
			tagGCHANDLE *gch = Module1.SaveObjectWeak(inst);
			localIndex = Module1.SyncCreateInstance(this.sdyalog, this.idx_class,  gch, 0);
			if (0 == localIndex)
			{
				throw new TelsalinCreateInstanceException("Cannot create instance in APL workspace");
			}
	
			I = this._interpreter;
			if (null != I)
			{
				// The owning interpreter, when present, is told about each created instance.
				I.InternalAddInstance();
			}

			if(null != init)
			{
				Call(init, null, localIndex, 0, null, null, false);
			}
			// The counter is incremented atomically and only after the optional init call has
			// returned.
			System.Threading.Interlocked.Increment(ref ToTelsalin.CreateCount);
			return localIndex;
		}
	}
	public static unsafe sTelsalinInterfaces * InterfacesFromObject(object obj)
	{
		ToTelsalin td;
		FieldInfo fi;
		ToTelsalin td2;
		FieldInfo fi2;

		Type t = obj.GetType();

		// The instance field is checked first and the "$ToTelsalinStatic" field second, both as
		// non-public instance fields; null results when neither holds a ToTelsalin.
		fi = t.GetField("$ToTelsalinInstance", BindingFlags.NonPublic | BindingFlags.Instance);
		if (null != fi)
		{
			td2 = (ToTelsalin) fi.GetValue(obj);
			if (null != td2)
			{
				return td2.sdyalog;
			}
		}
		fi2 = t.GetField("$ToTelsalinStatic", BindingFlags.NonPublic | BindingFlags.Instance);

		if (null!= fi2)
		{
			td = (ToTelsalin) fi2.GetValue(obj);
			if (null != td)
			{
				return td.sdyalog;
			}

		}
		return null;
	}

	#region IDisposable Members
	/// <summary>
	/// The flag is ignored, so disposing and finalizing both run the same Destroy.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
	{
		this.Destroy();
	}

	public void Dispose()
	{
		this.Dispose(true);
		// After explicit disposal the runtime is told not to finalize this object.
		System.GC.SuppressFinalize(this);
	}
	#endregion
}

/// <summary>
/// Holds one function signature: name, return type, parallel arrays of argument types and names,
/// and method attributes.
/// </summary>
class FunctionDefinition {

	public string Name;
	public Type ReturnType;
	public Type[] ArgTypes;
	public string[] ArgNames;
	public System.Reflection.MethodAttributes atts;


	/// <summary>
	/// Returns a new array one element longer with this at the end, for example 2 entries give 3
	/// with this at index 2; the input array is unchanged, and a null input throws.
	/// </summary>
	public FunctionDefinition[] Append(FunctionDefinition[] all)
	{
		FunctionDefinition[] result;
		int n;
		int i;

		n = all.Length;
		result = new FunctionDefinition[ n + 1 ];
		for(i = 0; i < all.Length; i++)
		{
			result[i] = all[i];
		}
		result[n] = this;
		return result;
	}
}
