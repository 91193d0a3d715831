using System;
using System.Globalization;

namespace Telsalin
{
    public partial struct Dec128
    {
        /// <summary>
        /// The BID encoding, stored in the same 128 bits as _mvalue (low word first), so GetBits
        /// and CT see what the arithmetic writes.
        /// </summary>
        internal unsafe BID_UINT128 _dvalue
        {
            get { mydecf m = _mvalue; return *(BID_UINT128*)&m; }
            set { BID_UINT128 v = value; _mvalue = *(mydecf*)&v; }
        }

        public static Dec128 Add(Dec128 d1, Dec128 d2) { return new Dec128(Module1.decf_add(d1._dvalue, d2._dvalue)); }
        public static Dec128 Subtract(Dec128 d1, Dec128 d2) { return new Dec128(Module1.decf_sub(d1._dvalue, d2._dvalue)); }
        public static Dec128 Multiply(Dec128 d1, Dec128 d2) { return new Dec128(Module1.decf_mul(d1._dvalue, d2._dvalue)); }

        /// <summary>
        /// Division by zero throws DivideByZeroException, as System.Decimal does.
        /// </summary>
        public static Dec128 Divide(Dec128 d1, Dec128 d2)
        {
            if (0 != Module1.decf_iszero(d2._dvalue))
                throw new DivideByZeroException();
            return new Dec128(Module1.decf_div(d1._dvalue, d2._dvalue));
        }

        /// <summary>
        /// The remainder takes the sign of the dividend, as System.Decimal's does.
        /// </summary>
        public static Dec128 Remainder(Dec128 d1, Dec128 d2)
        {
            if (0 != Module1.decf_iszero(d2._dvalue))
                throw new DivideByZeroException();
            return new Dec128(Module1.fmodd128(d1._dvalue, d2._dvalue));
        }

        public static Dec128 Negate(Dec128 d) { return new Dec128(Module1.decf_negate(d._dvalue)); }

        public static int Compare(Dec128 d1, Dec128 d2)
        {
            if (0 != Module1.decf_lt(d1._dvalue, d2._dvalue)) return -1;
            if (0 != Module1.decf_gt(d1._dvalue, d2._dvalue)) return 1;
            return 0;
        }

        public int CompareTo(Dec128 value) { return Compare(this, value); }

        public int CompareTo(object value)
        {
            if (null == value) return 1;
            if (!(value is Dec128)) throw new ArgumentException("Object must be of type Dec128.");
            return Compare(this, (Dec128)value);
        }

        /// <summary>
        /// Equal values are equal whatever their exponents: 1.0 equals 1.00.
        /// </summary>
        public bool Equals(Dec128 value) { return 0 != Module1.decf_eq(_dvalue, value._dvalue); }

        public override bool Equals(object value) { return value is Dec128 && Equals((Dec128)value); }

        /// <summary>
        /// Rounds d to the given number of decimals under the midpoint mode; the global rounding
        /// mode is restored afterwards.
        /// </summary>
        public static Dec128 Round(Dec128 d, int decimals, MidpointRounding mode)
        {
            int old = Module1.fe_dec_getround();
            Module1.fe_dec_setround(getroundmode(mode));
            try
            {
                return new Dec128(Module1.quantized128(d._dvalue, Module1.scalbnd128(Module1.DecfOne, -decimals)));
            }
            finally
            {
                Module1.fe_dec_setround(old);
            }
        }

        public static Dec128 Round(Dec128 d, MidpointRounding mode) { return Round(d, 0, mode); }

        /// <summary>
        /// Truncates toward zero, as System.Decimal's conversions do; a value outside
        /// [min, max] (or NaN/infinity) throws OverflowException.
        /// </summary>
        static BID_UINT128 CheckedTruncate(Dec128 d, BID_UINT128 min, BID_UINT128 max)
        {
            BID_UINT128 t = Module1.truncd128(d._dvalue);
            if (0 == Module1.decf_isfinite(t) || 0 != Module1.decf_lt(t, min) || 0 != Module1.decf_gt(t, max))
                throw new OverflowException("Value was either too large or too small for the target type.");
            return t;
        }

        static long ToIntegral(Dec128 d, long min, long max)
        {
            return Module1.decf_to_int64(CheckedTruncate(d, Module1.decf_from_int64(min), Module1.decf_from_int64(max)));
        }

        public static byte ToByte(Dec128 d) { return (byte)ToIntegral(d, byte.MinValue, byte.MaxValue); }
        public static sbyte ToSByte(Dec128 d) { return (sbyte)ToIntegral(d, sbyte.MinValue, sbyte.MaxValue); }
        public static short ToInt16(Dec128 d) { return (short)ToIntegral(d, short.MinValue, short.MaxValue); }
        public static ushort ToUInt16(Dec128 d) { return (ushort)ToIntegral(d, ushort.MinValue, ushort.MaxValue); }
        public static int ToInt32(Dec128 d) { return (int)ToIntegral(d, int.MinValue, int.MaxValue); }
        public static uint ToUInt32(Dec128 d) { return (uint)ToIntegral(d, uint.MinValue, uint.MaxValue); }
        public static long ToInt64(Dec128 d) { return ToIntegral(d, long.MinValue, long.MaxValue); }

        public static ulong ToUInt64(Dec128 d)
        {
            return Module1.decf_to_uint64(CheckedTruncate(d, Module1.DecfZero, Module1.decf_from_uint64(ulong.MaxValue)));
        }

        public static double ToDouble(Dec128 d) { return Module1.decf_to_double(d._dvalue); }
        public static float ToSingle(Dec128 d) { return (float)Module1.decf_to_double(d._dvalue); }

        public bool ToBoolean(IFormatProvider provider) { return 0 == Module1.decf_iszero(_dvalue); }

        public override string ToString() { return ToString(null, NumberFormatInfo.CurrentInfo); }

        /// <summary>
        /// Splits the value into its sign, its digits and the position of the decimal point
        /// counted from the right (the negated exponent).
        /// </summary>
        void Digits(out bool negative, out string digits, out int scale)
        {
            string s = Module1.bid128_to_string(_dvalue);
            negative = s.StartsWith("-");
            int e = s.IndexOf('E');
            digits = s.Substring(negative ? 1 : 0, e - (negative ? 1 : 0));
            scale = -int.Parse(s.Substring(e + 1), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Plain text of digits with the point scale places from the right, grouped in threes
        /// when a group separator is given.
        /// </summary>
        static string Plain(string digits, int scale, NumberFormatInfo nfi, string group)
        {
            if (scale < 0)
            {
                digits = digits + new string('0', -scale);
                scale = 0;
            }
            if (digits.Length <= scale)
                digits = new string('0', scale - digits.Length + 1) + digits;
            string whole = digits.Substring(0, digits.Length - scale);
            if (null != group)
                for (int i = whole.Length - 3; i > 0; i -= 3)
                    whole = whole.Insert(i, group);
            return 0 == scale ? whole : whole + nfi.NumberDecimalSeparator + digits.Substring(digits.Length - scale);
        }

        /// <summary>
        /// d.ddd…E±x with the digits' first digit before the point and decimals digits after it
        /// (-1: as many as there are), rounding half away from zero when digits are dropped.
        /// </summary>
        static string Scientific(string digits, int decimals, int adjusted, NumberFormatInfo nfi)
        {
            if (decimals >= 0 && digits.Length > decimals + 1)
            {
                Dec128 m = Dec128.Parse(digits.Substring(0, decimals + 1) + "." + digits.Substring(decimals + 1), CultureInfo.InvariantCulture);
                string r = Dec128.Round(m, MidpointRounding.AwayFromZero).ToString(null, CultureInfo.InvariantCulture);
                if (r.Length > decimals + 1)
                {
                    adjusted++;
                    r = r.Substring(0, decimals + 1);
                }
                digits = r;
            }
            if (decimals >= 0)
                digits = digits.PadRight(decimals + 1, '0');
            string mantissa = digits.Length > 1 ? digits.Substring(0, 1) + nfi.NumberDecimalSeparator + digits.Substring(1) : digits;
            return mantissa + "E" + (adjusted < 0 ? nfi.NegativeSign : nfi.PositiveSign) + Math.Abs(adjusted).ToString(CultureInfo.InvariantCulture);
        }
    }
}
