using System;
using System.Reflection;
using System.Threading;
using Telsalin;

public partial class ToTelsalin
{
	~ToTelsalin()
	{
		OnFinalize();
	}

	/// <summary>
	/// Calls APL function fn of instance inst (or of the class, for its class index). args is null
	/// for no argument, the one argument, or an object[] of nargs arguments (passed as a nested
	/// vector); the result is converted to retType, or dropped when retType is null. An APL error
	/// is thrown as TelsalinErrorException with the APL message.
	/// </summary>
	public unsafe object Call(string fn, object x, int inst, int nargs, object args, Type retType, bool flag)
	{
		if (null != this._interpreter)
		{
			Module1.CheckSyserror((int)this._interpreter.Syserror);
		}
		if (null == this.sdyalog || !Module1.TelsalinInterpreter_CheckStillLoaded(this._interpreter))
		{
			throw new TelsalinUnloadedException();
		}
		Pocket* arg = null;
		Pocket* result = null;
		if (0 != nargs)
		{
			arg = Module1.ObjectToPockCore(this.sdyalog, args, 0, 0);
		}
		int err;
		try
		{
			fixed (char* name = fn)
			{
				err = Module1.EngCall(this.sdyalog, inst, name, arg, &result);
			}
		}
		finally
		{
			if (null != arg)
			{
				Module1.PockRelease(this.sdyalog, arg);
			}
		}
		if (0 != err)
		{
			Module1.ThrowEngineError(this.sdyalog, err);
		}
		if (null == result)
		{
			return null;
		}
		try
		{
			return null == retType ? null : Module1.PockToType(this.sdyalog, (long)result, -1, retType);
		}
		finally
		{
			Module1.PockRelease(this.sdyalog, result);
		}
	}

	/// <summary>
	/// Loads the workspace image into the engine and finds the class named name in it.
	/// </summary>
	public unsafe void Load(byte[] ws, Assembly ass, Type type, string name, string WS, TelsalinInterpreter Interpreter)
	{
		Module1.LoadDataWorkspace(this.sdyalog, ws, WS);
		fixed (char* wsName = WS)
		fixed (char* cls = name)
		{
			this.idx_class = Module1.EngFindClass(this.sdyalog, wsName, cls);
		}
		if (0 == this.idx_class)
		{
			throw new TelsalinLoadException("Class " + name + " not found in workspace " + WS);
		}
	}

	/// <summary>
	/// Releases an instance made by InstanceCreate: the engine forgets it and the interpreter
	/// counts one instance less.
	/// </summary>
	public unsafe void InstanceRelease(int inst)
	{
		if (null != this.sdyalog && Module1.TelsalinInterpreter_CheckStillLoaded(this._interpreter))
		{
			Module1.EngReleaseInstance(this.sdyalog, inst);
		}
		if (null != this._interpreter)
		{
			this._interpreter.InternalRemoveInstance();
		}
		Interlocked.Increment(ref ToTelsalin.DisposeCount);
	}
}
