// Replacement for the decimal floating-point library (bid128_* functions, built with global
// rounding mode and global exception flags). Arithmetic is handed on to PeterO.Numbers (EDecimal
// in the Decimal128 context); this file only encodes and decodes the 128-bit BID layout:
// sign bit 127, then either a 14-bit biased exponent (bias 6176) and a 113-bit coefficient, or
// the special forms 11110 (infinity) and 11111 (NaN) in bits 126..122.
using System;
using PeterO.Numbers;

internal partial class Module1
{
	/// <summary>
	/// Rounding mode: 0 nearest-even, 1 downward, 2 upward, 3 toward zero, 4 nearest-away.
	/// </summary>
	internal static uint _IDEC_glbround;
	/// <summary>
	/// Sticky exception flags: 1 invalid, 4 divide by zero, 8 overflow, 16 underflow, 32 inexact.
	/// </summary>
	internal static uint _IDEC_glbflags;

	const int BidBias = 6176;
	static readonly EInteger BidLimit = EInteger.FromInt32(10).Pow(34);

	static unsafe EDecimal BidDecode(BID_UINT128 x)
	{
		ulong* w = (ulong*)&x;
		ulong lo = w[0], hi = w[1];
		bool negative = 0 != (hi >> 63);
		EDecimal r;
		if ((hi & 0x7C00000000000000uL) == 0x7C00000000000000uL)
		{
			r = EDecimal.NaN;
		}
		else if ((hi & 0x7C00000000000000uL) == 0x7800000000000000uL)
		{
			r = EDecimal.PositiveInfinity;
		}
		else if ((hi & 0x6000000000000000uL) == 0x6000000000000000uL)
		{
			// The long-coefficient form always exceeds 10^34 - 1: non-canonical, read as zero.
			r = EDecimal.Create(EInteger.Zero, (int)((hi >> 47) & 0x3FFF) - BidBias);
		}
		else
		{
			EInteger coefficient = EInteger.FromUInt64(hi & 0x1FFFFFFFFFFFFuL).ShiftLeft(64).Add(EInteger.FromUInt64(lo));
			if (coefficient.CompareTo(BidLimit) >= 0)
			{
				coefficient = EInteger.Zero;
			}
			r = EDecimal.Create(coefficient, (int)((hi >> 49) & 0x3FFF) - BidBias);
		}
		return negative ? r.Negate() : r;
	}

	static unsafe BID_UINT128 BidEncode(EDecimal d)
	{
		BID_UINT128 x = new BID_UINT128();
		ulong* w = (ulong*)&x;
		ulong sign = d.IsNegative ? 0x8000000000000000uL : 0;
		if (d.IsNaN())
		{
			w[1] = 0x7C00000000000000uL;
			return x;
		}
		if (d.IsInfinity())
		{
			w[1] = sign | 0x7800000000000000uL;
			return x;
		}
		EInteger coefficient = d.UnsignedMantissa;
		int exponent = d.Exponent.ToInt32Checked() + BidBias;
		w[0] = (ulong)coefficient.ToInt64Unchecked();
		w[1] = sign | ((ulong)exponent << 49) | ((ulong)coefficient.ShiftRight(64).ToInt64Unchecked() & 0x1FFFFFFFFFFFFuL);
		return x;
	}

	/// <summary>
	/// The Decimal128 context with the global rounding mode and blank flags.
	/// </summary>
	static EContext BidContext()
	{
		ERounding[] modes = { ERounding.HalfEven, ERounding.Floor, ERounding.Ceiling, ERounding.Down, ERounding.HalfUp };
		return EContext.Decimal128.WithRounding(modes[_IDEC_glbround <= 4 ? _IDEC_glbround : 0]).WithBlankFlags();
	}

	/// <summary>
	/// Adds the flags an operation raised in ctx to the global flags.
	/// </summary>
	static BID_UINT128 BidResult(EDecimal d, EContext ctx)
	{
		int f = ctx.Flags;
		if (0 != (f & EContext.FlagInvalid)) _IDEC_glbflags |= 1;
		if (0 != (f & EContext.FlagDivideByZero)) _IDEC_glbflags |= 4;
		if (0 != (f & EContext.FlagOverflow)) _IDEC_glbflags |= 8;
		if (0 != (f & EContext.FlagUnderflow)) _IDEC_glbflags |= 16;
		if (0 != (f & EContext.FlagInexact)) _IDEC_glbflags |= 32;
		return BidEncode(d);
	}

	static BID_UINT128 BidRound(EDecimal d)
	{
		EContext ctx = BidContext();
		return BidResult(d.RoundToPrecision(ctx), ctx);
	}

	internal static BID_UINT128 bid128_add(BID_UINT128 a, BID_UINT128 b) { EContext c = BidContext(); return BidResult(BidDecode(a).Add(BidDecode(b), c), c); }
	internal static BID_UINT128 bid128_sub(BID_UINT128 a, BID_UINT128 b) { EContext c = BidContext(); return BidResult(BidDecode(a).Subtract(BidDecode(b), c), c); }
	internal static BID_UINT128 bid128_mul(BID_UINT128 a, BID_UINT128 b) { EContext c = BidContext(); return BidResult(BidDecode(a).Multiply(BidDecode(b), c), c); }
	internal static BID_UINT128 bid128_div(BID_UINT128 a, BID_UINT128 b) { EContext c = BidContext(); return BidResult(BidDecode(a).Divide(BidDecode(b), c), c); }

	/// <summary>
	/// IEEE remainder: a - n*b with n the quotient rounded to nearest even.
	/// </summary>
	internal static BID_UINT128 bid128_rem(BID_UINT128 a, BID_UINT128 b) { EContext c = BidContext(); return BidResult(BidDecode(a).RemainderNear(BidDecode(b), c), c); }

	/// <summary>
	/// a rounded (by the global mode) to the exponent of b.
	/// </summary>
	internal static BID_UINT128 bid128_quantize(BID_UINT128 a, BID_UINT128 b) { EContext c = BidContext(); return BidResult(BidDecode(a).Quantize(BidDecode(b), c), c); }

	/// <summary>
	/// minNum/maxNum: a NaN operand gives the other operand.
	/// </summary>
	internal static BID_UINT128 bid128_minnum(BID_UINT128 a, BID_UINT128 b)
	{
		EDecimal x = BidDecode(a), y = BidDecode(b);
		if (x.IsNaN()) return b;
		if (y.IsNaN()) return a;
		return x.CompareTo(y) <= 0 ? a : b;
	}

	internal static BID_UINT128 bid128_maxnum(BID_UINT128 a, BID_UINT128 b)
	{
		EDecimal x = BidDecode(a), y = BidDecode(b);
		if (x.IsNaN()) return b;
		if (y.IsNaN()) return a;
		return x.CompareTo(y) >= 0 ? a : b;
	}

	/// <summary>
	/// The magnitude of a with the sign of b.
	/// </summary>
	internal static unsafe BID_UINT128 bid128_copySign(BID_UINT128 a, BID_UINT128 b)
	{
		ulong* wa = (ulong*)&a;
		ulong* wb = (ulong*)&b;
		wa[1] = (wa[1] & 0x7FFFFFFFFFFFFFFFuL) | (wb[1] & 0x8000000000000000uL);
		return a;
	}

	internal static unsafe BID_UINT128 bid128_negate(BID_UINT128 x)
	{
		((ulong*)&x)[1] ^= 0x8000000000000000uL;
		return x;
	}

	internal static unsafe BID_UINT128 bid128_abs(BID_UINT128 x)
	{
		((ulong*)&x)[1] &= 0x7FFFFFFFFFFFFFFFuL;
		return x;
	}

	internal static BID_UINT128 bid128_sqrt(BID_UINT128 x) { EContext c = BidContext(); return BidResult(BidDecode(x).SquareRoot(c), c); }

	static BID_UINT128 BidRoundIntegral(BID_UINT128 x, ERounding mode, bool exact)
	{
		EContext c = EContext.Decimal128.WithRounding(mode).WithBlankFlags();
		EDecimal d = BidDecode(x);
		return BidResult(exact ? d.RoundToIntegerExact(c) : d.RoundToIntegerNoRoundedFlag(c), c);
	}

	internal static BID_UINT128 bid128_round_integral_positive(BID_UINT128 x) { return BidRoundIntegral(x, ERounding.Ceiling, false); }
	internal static BID_UINT128 bid128_round_integral_negative(BID_UINT128 x) { return BidRoundIntegral(x, ERounding.Floor, false); }
	internal static BID_UINT128 bid128_round_integral_zero(BID_UINT128 x) { return BidRoundIntegral(x, ERounding.Down, false); }
	internal static BID_UINT128 bid128_round_integral_nearest_away(BID_UINT128 x) { return BidRoundIntegral(x, ERounding.HalfUp, false); }

	/// <summary>
	/// Rounds by the global rounding mode and raises inexact when the value changes.
	/// </summary>
	internal static BID_UINT128 bid128_round_integral_exact(BID_UINT128 x)
	{
		EContext c = BidContext();
		return BidResult(BidDecode(x).RoundToIntegerExact(c), c);
	}

	internal static BID_UINT128 bid128_scalbn(BID_UINT128 x, int n)
	{
		EContext c = BidContext();
		return BidResult(BidDecode(x).ScaleByPowerOfTen(n, c), c);
	}

	/// <summary>
	/// The exponent of the most significant digit; int.MinValue for zero, int.MaxValue for
	/// infinity and NaN (both invalid).
	/// </summary>
	internal static int bid128_ilogb(BID_UINT128 x)
	{
		EDecimal d = BidDecode(x);
		if (d.IsNaN() || d.IsInfinity())
		{
			_IDEC_glbflags |= 1;
			return int.MaxValue;
		}
		if (d.IsZero)
		{
			_IDEC_glbflags |= 1;
			return int.MinValue;
		}
		return d.Exponent.ToInt32Checked() + d.UnsignedMantissa.GetDigitCountAsEInteger().ToInt32Checked() - 1;
	}

	internal static int bid128_isZero(BID_UINT128 x) { EDecimal d = BidDecode(x); return d.IsFinite && d.IsZero ? 1 : 0; }
	internal static unsafe int bid128_isSigned(BID_UINT128 x) { return (int)(((ulong*)&x)[1] >> 63); }
	internal static int bid128_isNaN(BID_UINT128 x) { return BidDecode(x).IsNaN() ? 1 : 0; }
	internal static int bid128_isInf(BID_UINT128 x) { return BidDecode(x).IsInfinity() ? 1 : 0; }
	internal static int bid128_isFinite(BID_UINT128 x) { return BidDecode(x).IsFinite ? 1 : 0; }

	/// <summary>
	/// Ordered comparison; NaN compares unordered (the callers' predicate is false).
	/// </summary>
	static int BidCompare(BID_UINT128 a, BID_UINT128 b, out bool unordered)
	{
		EDecimal x = BidDecode(a), y = BidDecode(b);
		unordered = x.IsNaN() || y.IsNaN();
		return unordered ? 0 : x.CompareTo(y);
	}

	internal static int bid128_quiet_equal(BID_UINT128 a, BID_UINT128 b) { bool u; int c = BidCompare(a, b, out u); return !u && c == 0 ? 1 : 0; }
	internal static int bid128_quiet_not_equal(BID_UINT128 a, BID_UINT128 b) { bool u; int c = BidCompare(a, b, out u); return u || c != 0 ? 1 : 0; }
	internal static int bid128_quiet_greater(BID_UINT128 a, BID_UINT128 b) { bool u; int c = BidCompare(a, b, out u); return !u && c > 0 ? 1 : 0; }
	internal static int bid128_quiet_greater_equal(BID_UINT128 a, BID_UINT128 b) { bool u; int c = BidCompare(a, b, out u); return !u && c >= 0 ? 1 : 0; }
	internal static int bid128_quiet_less(BID_UINT128 a, BID_UINT128 b) { bool u; int c = BidCompare(a, b, out u); return !u && c < 0 ? 1 : 0; }
	internal static int bid128_quiet_less_equal(BID_UINT128 a, BID_UINT128 b) { bool u; int c = BidCompare(a, b, out u); return !u && c <= 0 ? 1 : 0; }

	/// <summary>
	/// APL tolerant equality: |a-b| is at most the comparison tolerance (Dec128.CT) times the
	/// larger magnitude.
	/// </summary>
	internal static int bid128_quiet_equal_tolerant(BID_UINT128 a, BID_UINT128 b)
	{
		EDecimal x = BidDecode(a), y = BidDecode(b);
		if (x.IsNaN() || y.IsNaN()) return 0;
		if (x.CompareTo(y) == 0) return 1;
		if (x.IsInfinity() || y.IsInfinity()) return 0;
		EDecimal ct = BidDecode(Telsalin.Dec128.CT._dvalue);
		EDecimal largest = EDecimal.Max(x.Abs(), y.Abs());
		return x.Subtract(y).Abs().CompareTo(ct.Multiply(largest)) <= 0 ? 1 : 0;
	}

	internal static int bid128_quiet_less_equal_tolerant(BID_UINT128 a, BID_UINT128 b)
	{
		return 0 != bid128_quiet_less(a, b) || 0 != bid128_quiet_equal_tolerant(a, b) ? 1 : 0;
	}

	/// <summary>
	/// Integer conversions round by the global mode; a NaN, infinite or out-of-range value raises
	/// invalid and gives the integer indefinite (the type's minimum).
	/// </summary>
	static EInteger BidToInteger(BID_UINT128 x, EInteger min, EInteger max, out bool invalid)
	{
		EDecimal d = BidDecode(x);
		invalid = true;
		if (!d.IsFinite) { _IDEC_glbflags |= 1; return min; }
		EContext c = BidContext();
		EInteger i = d.RoundToIntegerExact(c).ToEInteger();
		if (i.CompareTo(min) < 0 || i.CompareTo(max) > 0) { _IDEC_glbflags |= 1; return min; }
		BidResult(EDecimal.Zero, c);
		invalid = false;
		return i;
	}

	internal static int bid128_to_int32_xint(BID_UINT128 x) { bool bad; return BidToInteger(x, EInteger.FromInt32(int.MinValue), EInteger.FromInt32(int.MaxValue), out bad).ToInt32Checked(); }
	internal static long bid128_to_int64_xint(BID_UINT128 x) { bool bad; return BidToInteger(x, EInteger.FromInt64(long.MinValue), EInteger.FromInt64(long.MaxValue), out bad).ToInt64Checked(); }

	/// <summary>
	/// Unsigned results come back in a signed type (the caller casts); an invalid value gives
	/// 0x80000000 / 0x8000000000000000.
	/// </summary>
	internal static int bid128_to_uint32_xint(BID_UINT128 x)
	{
		bool bad;
		EInteger i = BidToInteger(x, EInteger.Zero, EInteger.FromUInt64(uint.MaxValue), out bad);
		return bad ? int.MinValue : (int)(uint)i.ToInt64Checked();
	}

	internal static long bid128_to_uint64_xint(BID_UINT128 x)
	{
		bool bad;
		EInteger i = BidToInteger(x, EInteger.Zero, EInteger.FromUInt64(ulong.MaxValue), out bad);
		return bad ? long.MinValue : i.ToInt64Unchecked();
	}

	internal static double bid128_to_binary64(BID_UINT128 x) { return BidDecode(x).ToDouble(); }

	internal static BID_UINT128 bid128_from_int32(int x) { return BidEncode(EDecimal.FromInt32(x)); }
	internal static BID_UINT128 bid128_from_int64(long x) { return BidEncode(EDecimal.FromInt64(x)); }
	internal static BID_UINT128 bid128_from_uint32(int x) { return BidEncode(EDecimal.FromInt64((uint)x)); }
	internal static BID_UINT128 bid128_from_uint64(long x) { return BidEncode(EDecimal.FromUInt64((ulong)x)); }

	/// <summary>
	/// The exact binary value, rounded to 34 digits by the global mode.
	/// </summary>
	internal static BID_UINT128 bid128_from_binary64(double x)
	{
		return BidRound(EDecimal.FromDouble(x));
	}

	/// <summary>
	/// Text as [-]coefficientE[+-]exponent, or [-]Inf / NaN.
	/// </summary>
	internal static string bid128_to_string(BID_UINT128 x)
	{
		EDecimal d = BidDecode(x);
		string sign = d.IsNegative ? "-" : "";
		if (d.IsNaN()) return "NaN";
		if (d.IsInfinity()) return sign + "Inf";
		int e = d.Exponent.ToInt32Checked();
		return sign + d.UnsignedMantissa.ToString() + "E" + (e < 0 ? "" : "+") + e.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Reads [+-]digits[.digits][E[+-]digits], Inf, Infinity or NaN (any case), rounding to 34
	/// digits; anything else gives NaN with the invalid flag.
	/// </summary>
	internal static BID_UINT128 bid128_from_string(string s)
	{
		string t = s.Trim();
		string body = t.TrimStart('+', '-');
		bool negative = t.StartsWith("-");
		if (body.Equals("inf", StringComparison.OrdinalIgnoreCase) || body.Equals("infinity", StringComparison.OrdinalIgnoreCase))
			return BidEncode(negative ? EDecimal.NegativeInfinity : EDecimal.PositiveInfinity);
		if (body.Equals("nan", StringComparison.OrdinalIgnoreCase))
			return BidEncode(EDecimal.NaN);
		if (body.Length == 0 || !char.IsDigit(body[0]) && body[0] != '.' || t.Length - body.Length > 1)
		{
			_IDEC_glbflags |= 1;
			return BidEncode(EDecimal.NaN);
		}
		try
		{
			return BidRound(EDecimal.FromString(t));
		}
		catch (FormatException)
		{
			_IDEC_glbflags |= 1;
			return BidEncode(EDecimal.NaN);
		}
	}
}
