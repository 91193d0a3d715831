/*
 * Wraps a 128-bit decimal floating-point value and gives it the conversions, operators, parsing
 * and formatting of a .NET numeric type. Arithmetic, conversion and comparison are handed to
 * Module1 functions that work on BID_UINT128 values. The mydecf words give four-word bit access
 * for GetBits and hashing. Parse and ToString translate between a provider's signs and separators
 * and the plain ASCII text that the Module1 string reader takes. The conversions from binary
 * floating point and the five-part constructor refuse NaN results by throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Reflection.Emit;

namespace Telsalin {
    [ComVisible(true)]
    [Serializable]
    [CLSCompliant(true)]
    [UnsafeValueTypeAttribute()]
    public partial struct Dec128 : IFormattable, IComparable, IConvertible, IComparable<Dec128>, IEquatable<Dec128>
    {
        /// <summary>
        /// Four 32-bit words, which GetBits reads out in the order i0, i1, i2, i3.
        /// </summary>
        struct mydecf
        {
            public int i0;
            public int i1;
            public int i2;
            public int i3;
        };

        mydecf _mvalue;

        /// <summary>
        /// ThreadStatic gives each thread its own copy, so the initializer runs on one thread only;
        /// other threads start from default(mydecf), which has the same all-zero words as new
        /// mydecf().
        /// </summary>
        [ThreadStatic]
        static mydecf _mqct = new mydecf();
        /// <summary>
        /// Returns a new Dec128 built from the calling thread's copy of _mqct, so the result can
        /// differ between threads.
        /// </summary>
        public static Dec128 CT { 
            get {
                Dec128 x = new Dec128();
                mydecf t = _mqct;
                x._mvalue = t;

                return x;
            }
        }

        /// <summary>
        /// These are public mutable fields, so any caller can reassign them for the whole process.
        /// MaxValue has 34 nines and the largest exponent.
        /// </summary>
        public static Dec128 MaxValue = Dec128.Parse("9.999999999999999999999999999999999E6144", CultureInfo.InvariantCulture);
        public static Dec128 MinusOne = new Dec128(-1);
        /// <summary>
        /// MinValue must stay below MaxValue in the source: static fields initialise in textual
        /// order, so moving this line up would negate a MaxValue that is not yet set.
        /// </summary>
        public static Dec128 MinValue = Dec128.Negate(MaxValue);
        public static Dec128 One = new Dec128(1);
        public static Dec128 Zero = new Dec128(0);

        /// <summary>
        /// The value is built as ((hi * DecfWordBase + mid) * DecfWordBase + lo), then negated if sign is set, then
        /// divided by ten to the scale, as decimal bits encode it. Any NaN result throws
        /// ArgumentOutOfRangeException, so an invalid scale never produces a stored value.
        /// </summary>
        public Dec128(int lo, int mid, int hi, [MarshalAs(UnmanagedType.U1)] bool sign, short scale)
        {
            // Each word is read as 32 unsigned bits.
            BID_UINT128 t1 = Module1.decf_from_uint32((uint)hi);
            // Multiplying by DecfWordBase between words shifts the running total up one word
            // before the next word is added.
            t1 = Module1.decf_mul(t1, Module1.DecfWordBase);
            BID_UINT128 t3 = Module1.decf_from_uint32((uint)mid);
            t1 = Module1.decf_add(t1, t3);
            t1 = Module1.decf_mul(t1, Module1.DecfWordBase);
            BID_UINT128 t2 = Module1.decf_from_uint32((uint)lo);
            t1 = Module1.decf_add(t1, t2);
            if (sign) t1 = Module1.decf_negate(t1);
            // Example: lo=12345, mid=0, hi=0, sign=false, scale=2 builds 12345, then scales it by
            // ten to the minus two, giving 123.45.
            t1 = Module1.scalbnd128(t1, -scale);
            if (0 != Module1.decf_isnan(t1))
            {
                throw new System.ArgumentOutOfRangeException();
            }
            else
                _dvalue = t1;
        }

        /// <summary>
        /// The integer constructors store the conversion result directly, with no NaN or range
        /// check.
        /// </summary>
        public Dec128(ulong value)
        {
            BID_UINT128 t = Module1.decf_from_uint64(value);
            _dvalue = t;
        }

        public Dec128(uint value)
        {
            BID_UINT128 t = Module1.decf_from_uint32(value);
            _dvalue = t;
        }

        public Dec128(float value)
        {
            // Widening float to double is exact, so the value converts as the same binary number
            // the double constructor would see.
            BID_UINT128 t = Module1.decf_from_double((double)value);
            // A NaN result is reported as OverflowException and is never stored.
            if (0 != Module1.decf_isnan(t))
                throw new System.OverflowException();
            else
                _dvalue = t;
        }

        public Dec128(long value)
        {
            BID_UINT128 t = Module1.decf_from_int64(value);
            _dvalue = t;
        }

        public Dec128(int value)
        {
            BID_UINT128 t = Module1.decf_from_int32(value);
            _dvalue = t;
        }

        public Dec128(double value)
        {
            BID_UINT128 t = Module1.decf_from_double(value);
            if (0 != Module1.decf_isnan(t))
                throw new System.OverflowException();
            else
                _dvalue = t;
        }

        Dec128(mydecf value)
        {
            _mvalue = value;
        }

        /// <summary>
        /// Wraps an existing encoding unchanged, NaN and infinities included.
        /// </summary>
        public Dec128(BID_UINT128 value)
        {
            _dvalue = value;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        bool _IsDec128(Object obj)
        {
            return obj is Dec128;
        }

        /// <summary>
        /// Returns a fresh array on each call, so changing it leaves this value alone.
        /// </summary>
        public static Int32[] GetBits(Dec128 d)
        {
            int[] bits = new int[4];
            bits[0] = d._mvalue.i0;
            bits[1] = d._mvalue.i1;
            bits[2] = d._mvalue.i2;
            bits[3] = d._mvalue.i3;
            return bits;
        }

        /// <summary>
        /// Reads a number written with the provider's signs and separators, as far as style
        /// allows (leading sign, decimal point, thousands separators, exponent, white space).
        /// Infinity and NaN are read too.
        /// </summary>
        public static Dec128 Parse(string s, NumberStyles style, IFormatProvider provider)
        {
            if (null == s)
                throw new ArgumentNullException("s");
            NumberFormatInfo info = NumberFormatInfo.GetInstance(provider);
            string t = s;
            // White space is trimmed only for the flags the style allows; any other white space is
            // left for the checks below and for the string reader.
            if (0 != (style & NumberStyles.AllowLeadingWhite)) t = t.TrimStart();
            if (0 != (style & NumberStyles.AllowTrailingWhite)) t = t.TrimEnd();
            // Group separators are removed before the decimal separator is mapped to '.'. With '.'
            // for grouping and ',' for decimals, "1.234,5" becomes "1234,5" and then "1234.5"; in
            // the other order the decimal point itself would be deleted.
            if (0 != (style & NumberStyles.AllowThousands)) t = t.Replace(info.NumberGroupSeparator, "");
            // The provider's sign strings become ASCII '-' or '+', so the checks below and the
            // string reader only have to handle those.
            if (t.StartsWith(info.NegativeSign)) t = "-" + t.Substring(info.NegativeSign.Length);
            else if (t.StartsWith(info.PositiveSign)) t = "+" + t.Substring(info.PositiveSign.Length);
            t = t.Replace(info.NumberDecimalSeparator, ".");
            // Infinity and NaN spellings skip the style checks: an optional sign followed by text
            // starting "inf", or exactly "nan".
            bool special = t.TrimStart('+', '-').ToLowerInvariant().StartsWith("inf") || t.Equals("nan", StringComparison.OrdinalIgnoreCase);
            // Example: "2.5" with NumberStyles.Integer throws here, because AllowDecimalPoint is
            // absent.
            if (!special && ((0 == (style & NumberStyles.AllowLeadingSign) && (t.StartsWith("-") || t.StartsWith("+")))
                || (0 == (style & NumberStyles.AllowDecimalPoint) && t.Contains("."))
                || (0 == (style & NumberStyles.AllowExponent) && t.IndexOfAny(new char[] { 'e', 'E' }) >= 0)))
                throw new FormatException("Input string was not in a correct format.");
            BID_UINT128 v = Module1.bid128_from_string(t);
            // A NaN result from any text other than the literal "nan" is treated as a format
            // error.
            if (0 != Module1.decf_isnan(v) && !t.Equals("nan", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Input string was not in a correct format.");
            return new Dec128(v);
        }

        public static Dec128 Parse(string s, NumberStyles style)
        {
            NumberFormatInfo info = NumberFormatInfo.CurrentInfo;
            return Parse(s, style, info);
        }

        public static Dec128 Parse(string s, IFormatProvider provider)
        {
            // The default style for this overload accepts white space, a leading sign, a decimal
            // point, an exponent and group separators.
            if (provider == null)
            {
                NumberFormatInfo info = NumberFormatInfo.CurrentInfo;
                provider = info;
            }
            return Parse(s, NumberStyles.Float | NumberStyles.AllowThousands, provider);
        }

        public static Dec128 Round(Dec128 d, int decimals)
        {
            // Midpoints default to MidpointRounding.ToEven, here and in the one-argument overload.
            return Dec128.Round(d, decimals, MidpointRounding.ToEven);
        }

        public static Dec128 Round(Dec128 d)
        {
            return Dec128.Round(d, MidpointRounding.ToEven);
        }

        static int getroundmode(MidpointRounding mode)
        {
            // Only ToEven and AwayFromZero are mapped; any other MidpointRounding value throws
            // ArgumentException.
            switch (mode)
            {
                case MidpointRounding.ToEven:
                    return 0;
                case MidpointRounding.AwayFromZero:
                    return 4;
                default:
                    throw new ArgumentException("mode is not a valid System::MidpointRounding value");
            }
        }


        /// <summary>
        /// Equal values hash alike whatever their exponents: the hash is taken from the canonical
        /// encoding.
        /// </summary>
        public override int GetHashCode()
        {
            return new Dec128(Module1.decf_canonise(_dvalue))._mvalue.GetHashCode();
        }

        public TypeCode GetTypeCode()
        {
            // Dec128 is not a built-in type, so Type.GetTypeCode gives TypeCode.Object.
            return Type.GetTypeCode(this.GetType());
        }

        public static Dec128 FromOACurrency(long cy)
        {
            Dec128 res = new Dec128();
            // cy counts OLE Automation currency in ten-thousandths, so 12345 becomes 12345 / 10000
            // = 1.2345.
            BID_UINT128 t = Module1.decf_from_int32(10000);
            t = Module1.decf_div(Module1.decf_from_int64(cy),
                                 t);
            res._dvalue = t;
            return res;
        }



        public byte ToByte(IFormatProvider provider)
        {   
            // These numeric IConvertible members ignore the provider and defer to the static
            // conversions.
            return Dec128.ToByte(this);
        }

        double System.IConvertible.ToDouble(System.IFormatProvider provider)
        {
            return Dec128.ToDouble(this);
        }

        short System.IConvertible.ToInt16(System.IFormatProvider provider)
        {
            return Dec128.ToInt16(this);
        }

        int System.IConvertible.ToInt32(System.IFormatProvider provider)
        {
            return Dec128.ToInt32(this);
        }

        long System.IConvertible.ToInt64(System.IFormatProvider provider)
        {
            return Dec128.ToInt64(this);
        }

        sbyte System.IConvertible.ToSByte(System.IFormatProvider provider)
        {
            return Dec128.ToSByte(this);
        }

        float System.IConvertible.ToSingle(System.IFormatProvider provider)
        {
            return Dec128.ToSingle(this);
        }

        /// <summary>
        /// G (or none): all the digits, plainly when the exponent is not positive and the value
        /// is not below 1E-6, else in scientific form; Fn: rounded to n decimals; Nn: the same
        /// with group separators; En: scientific with n decimals. Signs and separators come from
        /// the provider.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            NumberFormatInfo nfi = NumberFormatInfo.GetInstance(provider);
            if (0 != Module1.decf_isnan(_dvalue)) return nfi.NaNSymbol;
            if (0 != Module1.decf_isinf(_dvalue)) return 0 != Module1.decf_signbit(_dvalue) ? nfi.NegativeInfinitySymbol : nfi.PositiveInfinitySymbol;
            // A null or empty format means G; only the first letter picks the kind, and its case
            // does not matter.
            char kind = string.IsNullOrEmpty(format) ? 'G' : char.ToUpperInvariant(format[0]);
            int n = -1;
            // Anything after the letter must be plain invariant digits, or FormatException is
            // thrown. n stays -1 when there are no digits, which later selects the default
            // precision. For G the digits are checked but not used.
            if (null != format && format.Length > 1 && !int.TryParse(format.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out n))
                throw new FormatException("Format specifier was invalid.");
            Dec128 v = this;
            if ('F' == kind || 'N' == kind)
                v = Dec128.Round(this, n < 0 ? nfi.NumberDecimalDigits : n, MidpointRounding.AwayFromZero);
            bool negative;
            string digits;
            int scale;
            v.Digits(out negative, out digits, out scale);
            string sign = negative ? nfi.NegativeSign : "";
            // adjusted is the power of ten of the leading digit: digits "12345" with scale 2
            // (123.45) give 5 - 1 - 2 = 2.
            int adjusted = digits.Length - 1 - scale;
            switch (kind)
            {
                case 'G':
                    // With digits "1", scale 6 gives adjusted -6 and the plain form, while scale 7
                    // gives -7 and the scientific form; a negative scale always goes scientific.
                    if (scale >= 0 && adjusted >= -6)
                        return sign + Plain(digits, scale, nfi, null);
                    // Trailing zeros are dropped before the scientific form, so "1200" becomes
                    // "12", and digits that are all zeros become "0". Precision -1 is passed for
                    // G.
                    return sign + Scientific(digits.TrimEnd('0').Length > 0 ? digits.Substring(0, Math.Max(1, digits.TrimEnd('0').Length)) : "0", -1, adjusted, nfi);
                case 'F':
                    return sign + Plain(digits, scale, nfi, null);
                case 'N':
                    return sign + Plain(digits, scale, nfi, nfi.NumberGroupSeparator);
                case 'E':
                    // E uses six decimals when no precision was given.
                    return sign + Scientific(digits, n < 0 ? 6 : n, adjusted, nfi);
            }
            // Format letters other than G, F, N and E end here.
            throw new FormatException("Format specifier was invalid.");
        }

        public string ToString(string format)
        {
            NumberFormatInfo info = NumberFormatInfo.CurrentInfo;
            return ToString(format, info);
        }

        public string ToString(IFormatProvider provider)
        {
            // A null provider means the current culture, and the null format passed on means G.
            if (provider == null)
            {
                NumberFormatInfo info = NumberFormatInfo.CurrentInfo;
                provider = info;
            }
            return ToString(null, provider);
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return Dec128.ToUInt16(this);
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return Dec128.ToUInt32(this);
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return Dec128.ToUInt64(this);
        }

        public static Dec128 operator +(Dec128 d1, Dec128 d2)
        {
            return Dec128.Add(d1, d2);
        }

        public static Dec128 operator +(Dec128 d)
        {
            return d;
        }

        public static Dec128 operator ++(Dec128 d)
        {
            // ++ and -- build the constant one on each call and go through Add and Subtract,
            // returning a new value.
            Dec128 i = new Dec128();
            BID_UINT128 t1 = Module1.decf_from_int32(1);
            i._dvalue = t1;
            return Dec128.Add(d, i);
        }

        public static Dec128 operator /(Dec128 d1, Dec128 d2)
        {
            return Dec128.Divide(d1, d2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(Dec128 d1, Dec128 d2)
        {
            return Dec128.Equals(d1, d2);
        }

        public static explicit operator byte(Dec128 value)
        {
            return Dec128.ToByte(value);
        }

        public static explicit operator sbyte(Dec128 value)
        {
            return Dec128.ToSByte(value);
        }

        public static explicit operator ushort(Dec128 value)
        {
            return Dec128.ToUInt16(value);
        }

        public static explicit operator short(Dec128 value)
        {
            return Dec128.ToInt16(value);
        }

        public static explicit operator uint(Dec128 value)
        {
            return Dec128.ToUInt32(value);
        }

        public static explicit operator int(Dec128 value)
        {
            return Dec128.ToInt32(value);
        }

        public static explicit operator ulong(Dec128 value)
        {
            return Dec128.ToUInt64(value);
        }

        public static explicit operator long(Dec128 value)
        {
            return Dec128.ToInt64(value);
        }

        public static explicit operator float(Dec128 value)
        {
            return Dec128.ToSingle(value);
        }

        public static explicit operator double(Dec128 value)
        {
            return Dec128.ToDouble(value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator >(Dec128 d1, Dec128 d2)
        {
            // The ordering operators test only the sign of Compare.
            return 0 <  Dec128.Compare(d1, d2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator >=(Dec128 d1, Dec128 d2)
        {
            return 0 <=  Dec128.Compare(d1, d2);
        }

        [SpecialName()]
        static Dec128 op_Implicit(BID_UINT128 value)
        {
            Dec128 res = new Dec128();
            res._dvalue = value;
            return res;
        }

        /// <summary>
        /// This implicit conversion can still throw: it goes through the double constructor, which
        /// turns NaN results into OverflowException. The float conversion below behaves the same
        /// way.
        /// </summary>
        public static implicit operator Dec128(double value)
        {
            return (new Dec128(value));
        }

        public static implicit operator Dec128(float value)
        {
            Dec128 c = new Dec128(value);
            return c;
        }

        public static implicit operator Dec128(long value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int64(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(ulong value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_uint64(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(int value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int32(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(uint value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_uint32(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(short value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int32(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(ushort value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int32(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(sbyte value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int32(value);
            c._dvalue = t;
            return c;
        }

        public static implicit operator Dec128(byte value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int32(value);
            c._dvalue = t;
            return c;
        }

        /// <summary>
        /// A char converts as its UTF-16 code unit, so 'A' gives 65; the narrower integer types
        /// likewise widen to int first, which is exact.
        /// </summary>
        public static implicit operator Dec128([MarshalAs(UnmanagedType.U2)] char value)
        {
            Dec128 c = new Dec128();
            BID_UINT128 t = Module1.decf_from_int32(value);
            c._dvalue = t;
            return c;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(Dec128 d1, Dec128 d2)
        {
            return 0 !=  Dec128.Compare(d1, d2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator <(Dec128 d1, Dec128 d2)
        {
            return 0 >  Dec128.Compare(d1, d2);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator <=(Dec128 d1, Dec128 d2)
        {
            return 0 >=  Dec128.Compare(d1, d2);
        }

        public static Dec128 operator %(Dec128 d1, Dec128 d2)
        {
            return Dec128.Remainder(d1, d2);
        }

        public static Dec128 operator *(Dec128 d1, Dec128 d2)
        {
            return Dec128.Multiply(d1, d2);
        }

        public static Dec128 operator -(Dec128 d1, Dec128 d2)
        {
            return Dec128.Subtract(d1, d2);
        }

        public static Dec128 operator -(Dec128 d)
        {
            return Dec128.Negate(d);
        }

        public static Dec128 operator --(Dec128 d)
        {
            Dec128 i = new Dec128();
            i._dvalue = Module1.decf_from_int32(1);
            return Subtract(d, i);
        }

        [return: MarshalAs(UnmanagedType.U2)]
        char IConvertible.ToChar(IFormatProvider provider)
        {
            // No conversion to char or DateTime is offered; both always throw
            // InvalidCastException.
            throw new System.InvalidCastException();
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new System.InvalidCastException();
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            // Conversion goes through text: this.ToString(), then Decimal.Parse with the current
            // culture and no group separators allowed. A value beyond decimal's range makes
            // Decimal.Parse throw OverflowException, and the provider is ignored.
            return Decimal.Parse(this.ToString(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent);
        }

        Object IConvertible.ToType(Type type, IFormatProvider provider)
        {
            // Types not listed below, string and object among them, fall through to
            // InvalidCastException.
            if ((null == type))
                throw new System.ArgumentNullException();
            if ((type == typeof(bool))) { return ToBoolean(provider); }
            if ((type == typeof(byte))) { return Dec128.ToByte(this); }
            if ((type == typeof(char))) { throw new System.InvalidCastException(); }
            if ((type == typeof(DateTime))) { throw new System.InvalidCastException(); }
            // This is the same text round trip as ToDecimal.
            if ((type == typeof(decimal))) { return Decimal.Parse(this.ToString(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent); }
            if ((type == typeof(double))) { return Dec128.ToDouble(this); }
            if ((type == typeof(short))) { return Dec128.ToInt16(this); }
            if ((type == typeof(int))) { return Dec128.ToInt32(this); }
            if ((type == typeof(long))) { return Dec128.ToInt64(this); }
            if ((type == typeof(sbyte))) { return Dec128.ToSByte(this); }
            if ((type == typeof(float))) { return Dec128.ToSingle(this); }
            if ((type == typeof(ushort))) { return Dec128.ToUInt16(this); }
            if ((type == typeof(uint))) { return Dec128.ToUInt32(this); }
            if ((type == typeof(ulong))) { return Dec128.ToUInt64(this); }
            throw new System.InvalidCastException();
        }


    }
}
