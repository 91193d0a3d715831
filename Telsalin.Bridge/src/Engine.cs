using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Telsalin;

/// <summary>
/// The bridge's side of the engine interface (stubs/TelsalinEngine/README.md): finding and
/// starting the engine, the interface block, and the calls through its tables.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// Slots of the telsalin table.
	/// </summary>
	internal const int ENG_LOADWORKSPACE = 0, ENG_FINDCLASS = 1, ENG_CREATEINSTANCE = 2, ENG_RELEASEINSTANCE = 3,
		ENG_CALL = 4, ENG_ACCESSFIELD = 5, ENG_ERRORMESSAGE = 6, ENG_UNLOADDOMAIN = 7, ENG_SHOWSESSION = 8,
		ENG_SETSYSERROR = 9, ENG_OUTPUT = 10, ENG_SHUTDOWN = 11, ENG_SETEXCEPTION = 12, ENG_RELEASEWEAK = 13, ENG_SETTING = 14;

	/// <summary>
	/// Function slot of one of the engine's tables.
	/// </summary>
	static unsafe IntPtr Slot(void* table, int slot)
	{
		return ((IntPtr*)table)[slot];
	}

	/// <summary>
	/// The block, when its engine has not had a syserror.
	/// </summary>
	static unsafe sTelsalinInterfaces* Live(sTelsalinInterfaces* s)
	{
		if (0 != s->syserror)
			throw new TelsalinHadSyserrorException();
		return s;
	}

	internal static unsafe int EngLoadWorkspace(sTelsalinInterfaces* s, byte* image, long length, char* name)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, byte*, long, char*, int>)Slot(Live(s)->telsalin, ENG_LOADWORKSPACE))(s, image, length, name);
	}

	internal static unsafe int EngFindClass(sTelsalinInterfaces* s, char* workspace, char* name)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, char*, char*, int>)Slot(Live(s)->telsalin, ENG_FINDCLASS))(s, workspace, name);
	}

	internal static unsafe int EngCreateInstance(sTelsalinInterfaces* s, int cls, tagGCHANDLE* weakInst)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, tagGCHANDLE*, int>)Slot(Live(s)->telsalin, ENG_CREATEINSTANCE))(s, cls, weakInst);
	}

	internal static unsafe int EngReleaseInstance(sTelsalinInterfaces* s, int inst)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, int>)Slot(s->telsalin, ENG_RELEASEINSTANCE))(s, inst);
	}

	internal static unsafe int EngCall(sTelsalinInterfaces* s, int inst, char* fn, Pocket* arg, Pocket** result)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, char*, Pocket*, Pocket**, int>)Slot(Live(s)->telsalin, ENG_CALL))(s, inst, fn, arg, result);
	}

	internal static unsafe int EngAccessField(sTelsalinInterfaces* s, int inst, int cls, char* name, Pocket* value, Pocket** result)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, int, char*, Pocket*, Pocket**, int>)Slot(Live(s)->telsalin, ENG_ACCESSFIELD))(s, inst, cls, name, value, result);
	}

	internal static unsafe int EngErrorMessage(sTelsalinInterfaces* s, char* buf, int len)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, char*, int, int>)Slot(s->telsalin, ENG_ERRORMESSAGE))(s, buf, len);
	}

	internal static unsafe int EngUnloadDomain(sTelsalinInterfaces* s, char* domain, char* assembly, int domainId)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, char*, char*, int, int>)Slot(s->telsalin, ENG_UNLOADDOMAIN))(s, domain, assembly, domainId);
	}

	internal static unsafe int EngShowSession(sTelsalinInterfaces* s)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int>)Slot(Live(s)->telsalin, ENG_SHOWSESSION))(s);
	}

	internal static unsafe int EngSetSysError(sTelsalinInterfaces* s, int code)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, int>)Slot(s->telsalin, ENG_SETSYSERROR))(s, code);
	}

	internal static unsafe int EngOutput(sTelsalinInterfaces* s, int nest, char* text, int kind)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, char*, int, int>)Slot(s->telsalin, ENG_OUTPUT))(s, nest, text, kind);
	}

	internal static unsafe int EngShutdown(sTelsalinInterfaces* s)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int>)Slot(s->telsalin, ENG_SHUTDOWN))(s);
	}

	internal static unsafe int EngSetException(sTelsalinInterfaces* s, tagGCHANDLE* exception, char* message)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, char*, int>)Slot(s->telsalin, ENG_SETEXCEPTION))(s, exception, message);
	}

	internal static unsafe int EngReleaseWeak(sTelsalinInterfaces* s, ulong space, ulong classdef)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, ulong, ulong, int>)Slot(s->telsalin, ENG_RELEASEWEAK))(s, space, classdef);
	}

	internal static unsafe int EngSetting(sTelsalinInterfaces* s, char* name, char* value)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, char*, char*, int>)Slot(s->telsalin, ENG_SETTING))(s, name, value);
	}

	/// <summary>
	/// The memory table: a new pocket, one reference more, one less.
	/// </summary>
	internal static unsafe Pocket* MemAlloc(sTelsalinInterfaces* s, long bytes)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, long, Pocket*>)Slot(s->memory, 0))(s, bytes);
	}

	internal static unsafe int MemAddRef(sTelsalinInterfaces* s, Pocket* p)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, Pocket*, int>)Slot(s->memory, 1))(s, p);
	}

	internal static unsafe int MemRelease(sTelsalinInterfaces* s, Pocket* p)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, Pocket*, int>)Slot(s->memory, 2))(s, p);
	}

	/// <summary>
	/// The metadata table: a .NET type the engine can name.
	/// </summary>
	internal static unsafe int MetaAddType(sTelsalinInterfaces* s, char* assembly, char* type)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, char*, char*, int>)Slot(s->meta, 0))(s, assembly, type);
	}

	/// <summary>
	/// The objects table: a data-binding request.
	/// </summary>
	internal static unsafe int ObjDataBind(sTelsalinInterfaces* s, int op, int* id, int* token, char* name, int i, int j, int* pick, int npick, LOCALP* value)
	{
		return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int, int*, int*, char*, int, int, int*, int, LOCALP*, int>)Slot(Live(s)->objects, 0))(s, op, id, token, name, i, j, pick, npick, value);
	}

	/// <summary>
	/// File name of the engine, set by SelectEngineFlavour from the flavour (bits, release, unicode).
	/// </summary>
	static string engineFileName = "TelsalinEngine.dll";

	/// <summary>
	/// The engine comes in one release build; bits and character width pick its file.
	/// </summary>
	internal static void SelectEngineFlavour(int bits, int intel, int unicode)
	{
		engineFileName = "TelsalinEngine" + (64 == bits ? "" : bits.ToString()) + (0 != unicode ? "" : "_classic") + ".dll";
	}

	/// <summary>
	/// Where the engine is: the interpreter's DllPath, else appSetting TelsalinDllPath, else beside
	/// Telsalin.Bridge.dll.
	/// </summary>
	internal static string EnginePath(TelsalinInterpreter interpreter)
	{
		if (null != interpreter && !string.IsNullOrEmpty(interpreter.DllPath))
			return interpreter.DllPath;
		string configured = ConfigurationManager.AppSettings["TelsalinDllPath"];
		if (!string.IsNullOrEmpty(configured))
			return configured;
		string dir = (null != interpreter && !string.IsNullOrEmpty(interpreter.DefaultDllPath)) ? interpreter.DefaultDllPath
			: NormalizeDir(typeof(Module1).Assembly.Location);
		return Path.Combine(dir, engineFileName);
	}

	/// <summary>
	/// Loads the engine assembly at path and starts one engine through its entry point; returns the
	/// 8-byte block that holds the engine's table block, or null with the reason in err.
	/// </summary>
	internal static unsafe HINSTANCE__* StartEngine(string path, ref string err)
	{
		try
		{
			Assembly engine = Assembly.LoadFrom(path);
			MethodInfo start = engine.GetType("TelsalinEngine.Exports", true).GetMethod("Start", BindingFlags.Public | BindingFlags.Static);
			long tables = (long)start.Invoke(null, new object[] { AppDomainThunks.Thunks });
			HINSTANCE__* h = (HINSTANCE__*)ProcessAlloc(8);
			*(long*)h = tables;
			return h;
		}
		catch (Exception e)
		{
			err = Q(path) + ": " + GetInnerException(e).Message;
			return null;
		}
	}

	static readonly Dictionary<string, IntPtr> cachedEngines = new Dictionary<string, IntPtr>();

	/// <summary>
	/// The engine for an assembly under an isolation mode. An interpreter brings its own engine.
	/// Otherwise engines are shared per process (default and process isolation), per application
	/// domain or per assembly; local isolation always starts a private engine.
	/// </summary>
	internal static unsafe HINSTANCE__* LoadCachedLibrary(tagISOLATION isolation, int debug, Assembly ass, string wsPath, TelsalinInterpreter interpreter, ref string err)
	{
		if (null != interpreter)
		{
			string info = null;
			if (IntPtr.Zero == interpreter.sdyalog)
				interpreter.Load(debug, ref info);
			return interpreter.Engine;
		}
		string key;
		switch (isolation)
		{
			case tagISOLATION._ApplicationIsolation:
				key = "domain:" + AppDomain.CurrentDomain.Id;
				break;
			case tagISOLATION._AssemblyIsolation:
				key = "assembly:" + (null == ass ? wsPath : ass.FullName);
				break;
			case tagISOLATION._LocalIsolation:
				return StartEngine(EnginePath(null), ref err);
			default:
				key = "process";
				break;
		}
		lock (cachedEngines)
		{
			IntPtr h;
			if (!cachedEngines.TryGetValue(key, out h))
			{
				h = (IntPtr)StartEngine(EnginePath(null), ref err);
				if (IntPtr.Zero != h)
					cachedEngines.Add(key, h);
			}
			return (HINSTANCE__*)h;
		}
	}

	/// <summary>
	/// A new interface block for the engine h; the interpreter's handle goes in interpreter.
	/// </summary>
	internal static unsafe void* AllocAndInitSTelsalinForDLL(HINSTANCE__* h, TelsalinInterpreter interpreter)
	{
		sTelsalinInterfaces* s = (sTelsalinInterfaces*)ProcessAlloc((ulong)sizeof(sTelsalinInterfaces));
		void** tables = *(void***)h;
		s->telsalin = (IDYALOG*)tables[0];
		s->objects = (IDYALOGOBJECTS*)tables[1];
		s->memory = (IDYALOGMEMORYMANAGER*)tables[2];
		s->trans = (IDYALOGTRANSLATE*)tables[3];
		s->sync = (IDYALOGSYNC*)tables[4];
		s->meta = (IDYALOGMETADATA*)tables[5];
		s->interpreter = null == interpreter ? null : SaveObject(interpreter);
		return s;
	}

	/// <summary>
	/// Stops the engine h and frees its block. Engines shared through the cache are dropped from
	/// it.
	/// </summary>
	internal static unsafe int FreeLibrary(HINSTANCE__* h)
	{
		if (null == h)
			return 0;
		lock (cachedEngines)
		{
			foreach (KeyValuePair<string, IntPtr> e in cachedEngines)
			{
				if (e.Value == (IntPtr)h)
				{
					cachedEngines.Remove(e.Key);
					break;
				}
			}
		}
		sTelsalinInterfaces* s = (sTelsalinInterfaces*)AllocAndInitSTelsalinForDLL(h, null);
		EngShutdown(s);
		ProcessFree(s);
		ProcessFree(h);
		return 1;
	}

	/// <summary>
	/// The engine's message for its last error.
	/// </summary>
	internal static unsafe string EngineErrorMessage(sTelsalinInterfaces* s)
	{
		char* buf = stackalloc char[1024];
		int n = EngErrorMessage(s, buf, 1024);
		return new string(buf, 0, n);
	}

	/// <summary>
	/// Turns an engine error into the exception the .NET caller sees: TelsalinErrorException with
	/// the APL message and error number; for a .NET exception the APL code let through, its
	/// message and error 90.
	/// </summary>
	internal static unsafe void ThrowEngineError(sTelsalinInterfaces* s, int err)
	{
		if (0 != s->syserror)
			throw new TelsalinHadSyserrorException();
		TelsalinErrorException e = new TelsalinErrorException(EngineErrorMessage(s));
		e.en = err;
		throw e;
	}

	internal static unsafe void LoadDataWorkspace(sTelsalinInterfaces* s, byte[] ws, string name)
	{
		fixed (byte* image = ws)
		fixed (char* n = name)
		{
			int err = EngLoadWorkspace(s, image, ws.Length, n);
			if (0 != err)
				ThrowEngineError(s, err);
		}
	}

	internal static unsafe int SyncCreateInstance(sTelsalinInterfaces* s, int cls, tagGCHANDLE* weakInst, int flags)
	{
		return EngCreateInstance(s, cls, weakInst);
	}

	/// <summary>
	/// Gets (value null) or sets a field of an instance (or of the class when inst is 0); a got
	/// value is converted to t.
	/// </summary>
	internal static unsafe object SyncAccessField(sTelsalinInterfaces* s, int inst, int cls, string name, object value, Type t)
	{
		Pocket* result = null;
		Pocket* p = null == value ? null : ObjectToPockCore(s, value, 0, 0);
		int err;
		fixed (char* n = name)
		{
			err = EngAccessField(s, inst, cls, n, p, &result);
		}
		if (null != p)
			PockRelease(s, p);
		if (0 != err)
			ThrowEngineError(s, err);
		if (null == result)
			return null;
		try
		{
			return PockToType(s, (long)result, -1, t);
		}
		finally
		{
			PockRelease(s, result);
		}
	}

	internal static unsafe int SyncUnloadDomain(sTelsalinInterfaces* s, char* domain, char* assembly, int domainId)
	{
		return EngUnloadDomain(s, domain, assembly, domainId);
	}

	internal static unsafe void OutputStatusString(sTelsalinInterfaces* s, int nest, string text, int kind = 2)
	{
		if (null == s || null == s->telsalin)
			return;
		fixed (char* t = text ?? "")
		{
			EngOutput(s, nest, t, kind);
		}
	}

	/// <summary>
	/// Marks the block and the engine dead after a syserror; later calls throw
	/// TelsalinHadSyserrorException.
	/// </summary>
	internal static unsafe void InterpreterHadSyserror(sTelsalinInterfaces* s, int code)
	{
		EngSetSysError(s, code);
		s->syserror = code;
	}

	internal static unsafe void sdyalog_ShowSession(IntPtr sdyalog)
	{
		sTelsalinInterfaces* s = (sTelsalinInterfaces*)sdyalog;
		EngShowSession(s);
	}

	internal static unsafe void sdyalog_SetSysError(IntPtr sdyalog, int code)
	{
		sTelsalinInterfaces* s = (sTelsalinInterfaces*)sdyalog;
		if (null != s)
			InterpreterHadSyserror(s, code);
	}

	/// <summary>
	/// Hands a .NET exception to the engine (for ⎕EXCEPTION) and returns the APL error number:
	/// the one an APL error carried, else 90 (EXCEPTION).
	/// </summary>
	internal static unsafe int ReturnException(sTelsalinInterfaces* s, Exception e)
	{
		int en = MapExceptionToError(e);
		if (0 == en)
			en = 90;
		fixed (char* m = e.Message)
		{
			EngSetException(s, SaveObject(e), m);
		}
		return en;
	}

	/// <summary>
	/// A ThreadMap carries the result of a request from an engine thread: the exception handle at
	/// offset 0, an abort flag at offset 8.
	/// </summary>
	internal static unsafe void SetRequestException(ThreadMap* map, Exception e)
	{
		*(tagGCHANDLE**)map = SaveObject(e);
	}

	internal static unsafe void SyncAbortThread(ThreadMap* map)
	{
		*(int*)((byte*)map + 8) = 1;
	}
}
