/// <summary>
/// Engine isolation, ordered by strictness: when the configuration and the assembly attribute
/// disagree, the larger value wins. Process: one engine per process; Application: one per
/// application domain; Assembly: one per assembly; Local: a private copy of the engine.
/// </summary>
public enum tagISOLATION
{
	ISOLATION_DEFAULT = 0,
	_ProcessIsolation = 1,
	_ApplicationIsolation = 2,
	_AssemblyIsolation = 3,
	_LocalIsolation = 4
}

/// <summary>
/// How a printf format character qualifies; 0 means it does not.
/// </summary>
internal enum QUALIFIER
{
	DYAL_QUALIFY = 1,
	BIGINT = 2
}

/// <summary>
/// Element kind a bit is stored as by SetBitElement; any other kind stores a byte.
/// </summary>
internal enum DataType
{
	apl_bool = 1,
	apl_decimal = 2
}

namespace Telsalin.Data
{
	/// <summary>
	/// Why the engine reports a change of bound data.
	/// </summary>
	public enum DATA_UPDATE_REASON
	{
		REASON_SET = 0,
		REASON_INSERT = 1,
		REASON_REMOVE = 2
	}

	/// <summary>
	/// Data-binding request codes passed to SyncDoDataBind. They are plain ints: the markup
	/// extensions pass 12 (proxy for a named collection or variable) and 13 (delegate of a
	/// type for a named function) in the same parameter.
	/// </summary>
	internal static class DATA_OP
	{
		internal const int FixShallowCopy = 1;
		internal const int Insert = 2;
		internal const int Remove = 3;
		internal const int GetItem = 4;
		internal const int SetItem = 5;
		internal const int IndexOf = 6;
		internal const int AddRow = 7;
		internal const int RemoveRow = 8;
		internal const int GetCell = 9;
		internal const int SetCell = 10;
	}
}
