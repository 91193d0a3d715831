using System.Runtime.InteropServices;

/// <summary>
/// Decimal-float constants and the double conversion used by the decf_* helpers and Dec128.
/// </summary>
internal partial class Module1
{
	internal static readonly BID_UINT128 DecfZero = bid128_from_int32(0);
	internal static readonly BID_UINT128 DecfOne = bid128_from_int32(1);
	internal static readonly BID_UINT128 DecfInt32Min = bid128_from_int32(int.MinValue);
	internal static readonly BID_UINT128 DecfInt32Max = bid128_from_int32(int.MaxValue);
	/// <summary>
	/// 2^32, the base of the words Dec128(lo, mid, hi, ...) is built from.
	/// </summary>
	internal static readonly BID_UINT128 DecfWordBase = bid128_from_int64(0x100000000L);

	internal static BID_UINT128 decf_from_double(double x)
	{
		return bid128_from_binary64(x);
	}
}
