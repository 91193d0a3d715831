/*
 * Collects static helpers of the partial Module1 class for several separate jobs. The
 * floating-point part reads IEEE 754 bit fields straight from Double and Single memory and
 * prepares double_conversion Bignum values: a significand and exponent pass through
 * NormalizeExponent and EstimatePower, InitialScaledStartValues fills numerator, denominator and
 * the two boundary deltas, and FixupMultiply10 works on those same four Bignums with the same
 * estimated_power to settle decimal_point. Other helpers convert BID_UINT128 values through Dec128
 * or decf_to_double, search names and members and return them to the host through a LOCALP
 * pointer, wrap Win32 file calls, and load a library together with its workspace. MakeDataType
 * reuses or emits a row type derived from btype, and SetCustomPropertyDescriptor and
 * EmitTypePropertyOverride add one property per column plus a shared static descriptor. The rest
 * throws module-load exceptions and reads or resets static initialization state.
 */
using CrtImplementationDetails;
    internal partial class Module1
    {
        /// <summary>
        /// Only a negative BignumCompare result gives true; equal Bignums and a greater a both give
        /// false.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool BignumLessThan(double_conversion.Bignum* a, double_conversion.Bignum* b)
        {
            return BignumCompare(a, b) < 0;
        }

        /// <summary>
        /// Reads the 8 bytes at the start of the Double as its raw IEEE 754 bit pattern,
        /// reinterpreted rather than converted, so 1.0 gives 0x3FF0000000000000.
        /// </summary>
        internal unsafe static ulong DoubleAsUInt64(double_conversion.Double* a)
        {
            return (ulong)(*((long*)a));
        }

        internal unsafe static int DoubleExponent(double_conversion.Double* a)
        {
            ulong bits = (ulong)(*((long*)a));
            // A zero exponent field marks zero or a subnormal, which has no hidden bit; it gets
            // the fixed exponent -1074, the same scale as the smallest normal numbers (field 1
            // also gives 1 - 1075 = -1074).
            if ((bits & 0x7ff0000000000000uL) == 0)
            {
                return -1074;
            }
            else
            {
                // The 11-bit field minus 1075 (bias 1023 plus the 52 fraction bits) is the
                // exponent for an integer significand: for 1.0 the field is 1023, giving -52, and
                // 2^52 × 2^-52 = 1.
                return (int)((bits >> 52) & 2047) - 1075;
            }
        }

        internal unsafe static ulong DoubleSignificand(double_conversion.Double* a)
        {
            ulong bits = (ulong)(*((long*)a));
            ulong fraction = bits & 0xfffffffffffffuL;
            // Normal values get the hidden bit added as bit 52, so the result lies in [2^52,
            // 2^53); zero and subnormals return the bare fraction, so DoubleSignificand ×
            // 2^DoubleExponent equals the magnitude of every finite value.
            if ((bits & 0x7ff0000000000000uL) != 0)
            {
                return fraction + 0x10000000000000uL;
            }
            return fraction;
        }

        /// <summary>
        /// True for zero as well as for subnormals, since only the exponent field is tested.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsDenormal(double_conversion.Double* a)
        {
            return (*((long*)a) & 0x7ff0000000000000L) == 0x0L;
        }

        /// <summary>
        /// True for finite values when the fraction is all zero and the exponent is above -1074,
        /// meaning an exact power of two such as 2^53, where the gap to the next lower double (1)
        /// is half the gap to the next higher one (2). Field 0 and field 1 both give -1074 and are
        /// excluded, because below 2^-1022 the spacing stays the same; the test also holds for
        /// infinity, whose fraction is zero.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleLowerBoundaryIsCloser(double_conversion.Double* a)
        {
            return (*((long*)a) & 0xfffffffffffffL) == 0x0L && DoubleExponent(a) != -1074;
        }

        /// <summary>
        /// Same reinterpretation as DoubleAsUInt64 for the 4-byte Single: 1.0f gives 0x3F800000.
        /// </summary>
        internal unsafe static uint SingleAsUInt32(double_conversion.Single* a)
        {
            return (uint)(*((int*)a));
        }

        internal unsafe static int SingleExponent(double_conversion.Single* a)
        {
            uint bits = (uint)(*((int*)a));
            // Single layout is 8 exponent bits with bias 127 and 23 fraction bits; a zero field
            // gives the fixed -149, which is 1 - 150.
            if ((bits & 0x7f800000) == 0)
            {
                return -149;
            }
            else
            {
                // Clearing the sign bit first changes nothing once the 8-bit mask is applied; 1.0f
                // has field 127, giving 127 - 150 = -23, which matches its significand 8388608 =
                // 2^23.
                return (int)(((bits & 2147483647u) >> 23) & 255) - 150;
            }
        }

        internal unsafe static uint SingleSignificand(double_conversion.Single* a)
        {
            uint bits = (uint)(*((int*)a));
            uint fraction = bits & 8388607;
            // Normal values get the hidden bit 2^23 added; zero and subnormals return the 23-bit
            // fraction alone.
            if ((bits & 0x7f800000) != 0)
            {
                return fraction + 8388608;
            }
            return fraction;
        }

        /// <summary>
        /// Zero counts here too, since only the exponent field is tested.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool SingleIsDenormal(double_conversion.Single* a)
        {
            return (*((int*)a) & 0x7f800000) == 0;
        }

        /// <summary>
        /// Same rule as DoubleLowerBoundaryIsCloser with Single's widths; the -149 test excludes
        /// both field 0 and field 1.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool SingleLowerBoundaryIsCloser(double_conversion.Single* a)
        {
            return (*((int*)a) & 8388607) == 0 && SingleExponent(a) != -149;
        }

        /// <summary>
        /// Returns only the adjusted exponent, because the shifted significand is a local copy.
        /// Each doubling lowers the exponent by one, so significand × 2^exponent is unchanged: a
        /// subnormal with significand 1 and exponent -1074 needs 52 doublings and returns -1126. If
        /// bit 52 is already set, the exponent comes back as is. The loop stops only once bit 52
        /// itself becomes set, so callers must pass a nonzero significand below 2^53.
        /// </summary>
        internal static int NormalizeExponent(ulong significand, int exponent)
        {
            if ((significand & 0x10000000000000uL) == 0)
            {
                do
                {
                    significand = significand * 2;
                    exponent = exponent - 1;
                }
                while ((significand & 0x10000000000000uL) == 0);
            }
            return exponent;
        }

        internal static int EstimatePower(int exponent)
        {
            // For a significand with bit 52 set, exponent + 52 is floor(log2 v); multiplying by
            // log10(2) ≈ 0.30103 and rounding up estimates the decimal exponent, and the 1e-10
            // keeps floating-point error from pushing a product that lands on an integer past it.
            // For 1000.0 (significand 1000 × 2^43, exponent -43), 9 × 0.30103 ≈ 2.71 rounds up to
            // 3, while 1000 has its decimal point at 4; FixupMultiply10 settles that difference.
            return (int)System.Math.Ceiling((exponent + 52) * 0.30102999566398114 - 1.0E-10);
        }

        /// <summary>
        /// Case exponent ≥ 0: v is the integer significand × 2^exponent, so numerator/denominator
        /// equals v / 10^estimated_power. With deltas, numerator and denominator are both doubled,
        /// keeping the ratio, while a delta of 2^exponent over the doubled denominator stands for
        /// half the gap between neighbouring doubles, held as an integer. Example: significand
        /// 2^52, exponent 1, power 16 gives numerator 2^54, denominator 2 × 10^16 and deltas of 2.
        /// </summary>
        internal unsafe static void InitialScaledStartValuesPositiveExponent(ulong significand, int exponent, int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool need_boundary_deltas, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            BignumAssignUInt64(numerator, significand);
            BignumShiftLeft(numerator, exponent);
            BignumAssignPowerUInt16(denominator, 10, estimated_power);
            if (need_boundary_deltas)
            {
                BignumShiftLeft(denominator, 1);
                BignumShiftLeft(numerator, 1);
                BignumAssignUInt16(delta_plus, 1);
                BignumShiftLeft(delta_plus, exponent);
                BignumAssignUInt16(delta_minus, 1);
                BignumShiftLeft(delta_minus, exponent);
            }
        }

        /// <summary>
        /// Case exponent &lt; 0 with estimated_power ≥ 0: the power of two moves into the
        /// denominator as 2^-exponent so that everything stays an integer, and
        /// numerator/denominator is again v / 10^estimated_power. After both are doubled, a delta
        /// of 1 is the half gap. For 1000.0 (exponent -43, power 3): numerator 1000 × 2^44,
        /// denominator 10^3 × 2^44, ratio 1, deltas 1.
        /// </summary>
        internal unsafe static void InitialScaledStartValuesNegativeExponentPositivePower(ulong significand, int exponent, int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool need_boundary_deltas, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            BignumAssignUInt64(numerator, significand);
            BignumAssignPowerUInt16(denominator, 10, estimated_power);
            BignumShiftLeft(denominator, -exponent);
            if (need_boundary_deltas)
            {
                BignumShiftLeft(denominator, 1);
                BignumShiftLeft(numerator, 1);
                BignumAssignUInt16(delta_plus, 1);
                BignumAssignUInt16(delta_minus, 1);
            }
        }

        /// <summary>
        /// Case both negative: 10^-estimated_power multiplies the numerator instead, so numerator =
        /// significand × 10^-k and denominator = 2^-exponent, again giving v / 10^k, and each delta
        /// is the half gap scaled by the same 10^-k. For 0.1, whose exponent field gives -56 and
        /// whose top bit is 2^-4, the estimate is ceil(-4 × 0.30103) = -1, so numerator =
        /// significand × 10 and denominator = 2^56.
        /// </summary>
        internal unsafe static void InitialScaledStartValuesNegativeExponentNegativePower(ulong significand, int exponent, int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool need_boundary_deltas, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            // Order matters: the deltas are set from numerator while it holds only what BignumAssignPowerUInt16
            // produced from 10 and -estimated_power, before BignumMultiplyByUInt64 is applied to numerator.
            BignumAssignPowerUInt16(numerator, 10, -estimated_power);
            if (need_boundary_deltas)
            {
                BignumAssignBignum(delta_plus, numerator);
                BignumAssignBignum(delta_minus, numerator);
            }
            BignumMultiplyByUInt64(numerator, significand);
            BignumAssignUInt16(denominator, 1);
            BignumShiftLeft(denominator, -exponent);
            if (need_boundary_deltas)
            {
                BignumShiftLeft(numerator, 1);
                BignumShiftLeft(denominator, 1);
            }
        }

        /// <summary>
        /// Chooses one of three setups from the signs of exponent and estimated_power; the middle
        /// branch computes the same values as
        /// InitialScaledStartValuesNegativeExponentPositivePower.
        /// </summary>
        internal unsafe static void InitialScaledStartValues(ulong significand, int exponent, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool lower_boundary_is_closer, int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool need_boundary_deltas, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            if (exponent >= 0)
            {
                InitialScaledStartValuesPositiveExponent(significand, exponent, estimated_power, need_boundary_deltas, numerator, denominator, delta_minus, delta_plus);
            }
            else if (estimated_power >= 0)
            {
                BignumAssignUInt64(numerator, significand);
                BignumAssignPowerUInt16(denominator, 10, estimated_power);
                BignumShiftLeft(denominator, -exponent);
                if (need_boundary_deltas)
                {
                    BignumShiftLeft(denominator, 1);
                    BignumShiftLeft(numerator, 1);
                    BignumAssignUInt16(delta_plus, 1);
                    BignumAssignUInt16(delta_minus, 1);
                }
            }
            else
            {
                InitialScaledStartValuesNegativeExponentNegativePower(significand, exponent, estimated_power, need_boundary_deltas, numerator, denominator, delta_minus, delta_plus);
            }
            // This runs after whichever branch was taken. delta_plus gets the extra BignumShiftLeft call and
            // delta_minus does not, so the two deltas are no longer treated alike; FixupMultiply10
            // tests whether they are equal.
            if (need_boundary_deltas && lower_boundary_is_closer)
            {
                // Doubling numerator, denominator and delta_plus keeps their ratios, while
                // delta_minus over the doubled denominator halves; this matches a power of two,
                // where for 2^53 the gap above is 2 and the gap below is 1.
                BignumShiftLeft(denominator, 1);
                BignumShiftLeft(numerator, 1);
                BignumShiftLeft(delta_plus, 1);
            }
        }

        /// <summary>
        /// Relies on numerator/denominator being v / 10^estimated_power as InitialScaledStartValues
        /// left it, so the test asks whether v plus the upper half gap reaches 10^estimated_power.
        /// For 1000.0 numerator equals denominator, the test passes, and decimal_point becomes 4,
        /// one above the estimate 3.
        /// </summary>
        internal unsafe static void FixupMultiply10(int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool is_even, int* decimal_point, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            bool in_range;
            // is_even decides whether reaching the bound exactly counts: with an even significand
            // the test is BignumPlusCompare(...) >= 0, otherwise it is > 0.
            if (is_even)
            {
                in_range = BignumPlusCompare(numerator, delta_plus, denominator) >= 0;
            }
            else
            {
                in_range = BignumPlusCompare(numerator, delta_plus, denominator) > 0;
            }
            // If the test passes, decimal_point is one more than the estimate. Otherwise
            // decimal_point stays at the estimate, and numerator and the deltas are each passed to
            // BignumMultiplyByUInt32 with 10.
            if (in_range)
            {
                *decimal_point = estimated_power + 1;
            }
            else
            {
                *decimal_point = estimated_power;
                BignumMultiplyByUInt32(numerator, 10);
                // Equal deltas stay equal with one multiplication and a copy; unequal deltas, as
                // left by the lower-boundary step, are each scaled so their 1:2 ratio holds.
                if (BignumCompare(delta_minus, delta_plus) == 0)
                {
                    BignumMultiplyByUInt32(delta_minus, 10);
                    BignumAssignBignum(delta_plus, delta_minus);
                }
                else
                {
                    BignumMultiplyByUInt32(delta_minus, 10);
                    BignumMultiplyByUInt32(delta_plus, 10);
                }
            }
        }

        internal unsafe static byte* VectorElementAt(double_conversion.CharVector* a, int index)
        {
            // The first 8 bytes of the CharVector are read as a pointer, and index is added to it as a
            // byte offset.
            return (byte*)(*((long*)a)) + index;
        }

        /// <summary>
        /// An all-ones exponent field covers both infinities and every NaN.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsSpecial(double_conversion.Double* a)
        {
            return (*((long*)a) & 0x7ff0000000000000L) == 0x7ff0000000000000L;
        }

        /// <summary>
        /// A NaN also needs a nonzero fraction; an all-ones exponent with a zero fraction is
        /// infinity.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsNan(double_conversion.Double* a)
        {
            ulong bits = (ulong)(*((long*)a));
            return (bits & 0x7ff0000000000000uL) == 0x7ff0000000000000uL && (bits & 0xfffffffffffffuL) != 0;
        }

        /// <summary>
        /// Clearing the sign bit first lets both +∞ and -∞ match; NaNs have a nonzero fraction and
        /// fail.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsInfinite(double_conversion.Double* a)
        {
            return (*((long*)a) & 0x7fffffffffffffffL) == 0x7ff0000000000000L;
        }

        /// <summary>
        /// Tests only the sign bit, so -0.0 and NaNs with the sign bit set also give -1; everything
        /// else gives 1.
        /// </summary>
        internal unsafe static int DoubleSign(double_conversion.Double* a)
        {
            int sign = 1;
            if ((*((long*)a) & unchecked((long)0x8000000000000000uL)) != 0x0L)
            {
                sign = -sign;
            }
            return sign;
        }

        /// <summary>
        /// SHORTEST and any mode not listed both reach the final return, so unrecognised modes map
        /// to SHORTEST; SHORTEST_SINGLE is caught inside default.
        /// </summary>
        internal static double_conversion.BignumDtoaMode DtoaToBignumDtoaMode(double_conversion.DoubleToStringConverter.DtoaMode dtoa_mode)
        {
            switch (dtoa_mode)
            {
                case double_conversion.DoubleToStringConverter.DtoaMode.SHORTEST:
                    break;
                case double_conversion.DoubleToStringConverter.DtoaMode.FIXED:
                    return double_conversion.BignumDtoaMode.FIXED;
                case double_conversion.DoubleToStringConverter.DtoaMode.PRECISION:
                    return double_conversion.BignumDtoaMode.PRECISION;
                default:
                    if (dtoa_mode == double_conversion.DoubleToStringConverter.DtoaMode.SHORTEST_SINGLE)
                    {
                        return double_conversion.BignumDtoaMode.SHORTEST_SINGLE;
                    }
                    break;
            }
            return double_conversion.BignumDtoaMode.SHORTEST;
        }

        /// <summary>
        /// When a equals b, a is returned.
        /// </summary>
        internal static int MaxInt(int a, int b)
        {
            return a >= b ? a : b;
        }

        /// <summary>
        /// Only the 64-bit field at the start of each DiyFp is read and written; anything stored
        /// after it in either struct is not touched.
        /// </summary>
        internal unsafe static void DiyFpSubtract(double_conversion.DiyFp* a, double_conversion.DiyFp* other)
        {
            *((long*)a) = *((long*)a) - *((long*)other);
        }

        /// <summary>
        /// Reads the same leading 64-bit field that DiyFpSubtract changes and DiyFpSetF writes.
        /// </summary>
        internal unsafe static ulong DiyFpF(double_conversion.DiyFp* a)
        {
            return (ulong)(*((long*)a));
        }

        internal unsafe static void DiyFpSetF(double_conversion.DiyFp* a, ulong new_value)
        {
            *((long*)a) = (long)(new_value);
        }

        /// <summary>
        /// Wraps the 128-bit value in Dec128 and converts it with ToDecimal(null).
        /// </summary>
        internal static decimal DecfToDecimal(BID_UINT128 s)
        {
            return new Telsalin.Dec128(s).ToDecimal(null);
        }

        /// <summary>
        /// The bool becomes a Dec128 built from 1 or 0 before the same conversion.
        /// </summary>
        internal static decimal DecfToDecimal([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
        {
            return new Telsalin.Dec128(b ? 1 : 0).ToDecimal(null);
        }

        internal static double DecfToDouble(BID_UINT128 x)
        {
            return decf_to_double(x);
        }
        
        /// <summary>
        /// Narrows the double from decf_to_double to the nearest float; magnitudes beyond float's
        /// range become infinity.
        /// </summary>
        internal static float DecfToSingle(BID_UINT128 x)
        {
            return (float)decf_to_double(x);
        }

        /// <summary>
        /// The bool is turned into the 128-bit form of 1 or 0 by decf_from_int32 and then converted
        /// like any other value.
        /// </summary>
        internal static double DecfToDouble([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
        {
            return decf_to_double(decf_from_int32(b ? 1 : 0));
        }

        internal static float DecfToSingle([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
        {
            return (float)decf_to_double(decf_from_int32(b ? 1 : 0));
        }

        /// <summary>
        /// Returns the Dec128 boxed as object.
        /// </summary>
        internal static object DecfToDec128(BID_UINT128 d)
        {
            return new Telsalin.Dec128(d);
        }

        /// <summary>
        /// Every namespace searched adds to the one matches list, so results pile up in namespace
        /// order and are all returned together.
        /// </summary>
        internal unsafe static int _SenseSearch(sTelsalinInterfaces* sdyalog, AssemblyCache ac, LOCALP* lp, string[] namespaces, string sName)
        {
            try
            {
                System.Collections.Generic.List<string> matches = new System.Collections.Generic.List<string>();

                // No namespace list searches sName unqualified once.
                string[] searched = namespaces ?? new string[1];
                int i = 0;
                while (i < searched.Length)
                {
                    string ns = searched[i];
                    string prefix = "";
                    // A namespace that is null, empty or unknown to the cache gets no prefix, so
                    // sName is searched unqualified for it as well: with namespaces {"System",
                    // "Other"} and sName "Con", and "Other" unknown, "System.Con" and then "Con"
                    // are searched.
                    if (!string.IsNullOrEmpty(ns) && ac.ContainsNamespace(ns))
                    {
                        prefix = prefix + ns + ".";
                    }
                    ac.SearchPartialMatch(prefix + sName, matches);
                    i = i + 1;
                }
                *((long*)lp) = ObjectListToPock<string>(sdyalog, matches);
                return matches.Count;
            }
            catch (System.Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// cp holds the partial name, and quns is an optional comma-separated namespace list split
        /// without trimming, so "A, B" yields " B" with its leading space. A null ac returns 0
        /// without searching; a saved object that is not an AssemblyCache fails the cast, which is
        /// caught and also returns 0.
        /// </summary>
        internal unsafe static int _SenseSearch(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* cp)
        {
            try
            {
                string name = new string(cp);
                string[] namespaces = null;
                if (quns != null)
                {
                    namespaces = new string(quns).Split(',');
                }
                if (ac != null)
                {
                    return _SenseSearch(sdyalog, (AssemblyCache)GetSavedObject(ac), lp, namespaces, name);
                }
            }
            catch (System.Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success and on failure alike; the member names reach the caller only
        /// through *lp.
        /// </summary>
        internal unsafe static int _GetMembers(sTelsalinInterfaces* sdyalog, System.Type t, System.Reflection.MemberTypes mTypes, LOCALP* lp, System.Reflection.BindingFlags bFlags, string sPattern)
        {
            try
            {
                System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                AssemblyMetaDataCache.GetMembers(t, mTypes, bFlags, sPattern, names);
                *((long*)lp) = ObjectListToPock<string>(sdyalog, names);
            }
            catch (System.Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Turns native bit flags into reflection filters: bit 8 of classes selects methods, bit 4
        /// fields and properties, and bit 256 events. For example classes = 12 selects methods,
        /// fields and properties, while classes = 0 leaves mTypes empty.
        /// </summary>
        internal unsafe static int _GetMembers(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp)
        {
            try
            {
                object o = GetSavedObject(handle);
                System.Type t = GetSavedType(o, type);
                // A null type ends the call with 0 and leaves *lp unwritten.
                if (null == t)
                {
                    return 0;
                }
                System.Reflection.MemberTypes mTypes = 0;
                System.Reflection.BindingFlags bFlags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy;
                // This is the only assignment to mTypes; the later tests OR into it, so this test
                // must stay first.
                if ((classes & 8) != 0)
                {
                    mTypes = System.Reflection.MemberTypes.Method;
                }
                if ((classes & 4) != 0)
                {
                    mTypes = mTypes | (System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property);
                }
                if (0 != (classes & 256))
                {
                    mTypes = mTypes | System.Reflection.MemberTypes.Event;
                }
                // A nonzero NonPublic replaces bFlags with the same set plus NonPublic.
                if (NonPublic != 0)
                {
                    bFlags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy;
                }
                // Instance members are added when the handle resolves to an object or the sign bit
                // (int.MinValue) of classes is set; otherwise only static members are listed.
                if (o != null || (classes & int.MinValue) != 0)
                {
                    bFlags = bFlags | System.Reflection.BindingFlags.Instance;
                }
                return _GetMembers(sdyalog, t, mTypes, lp, bFlags, new string(cp));
            }
            catch (System.Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// The pointer goes into a static field of MarkupBase, so it is shared by every user of
        /// that class and the last call wins.
        /// </summary>
        internal unsafe static void DataMarkupSetHostSTelsalin(sTelsalinInterfaces* sdyalog)
        {
            Telsalin.Markup.MarkupBase.host_sdyalog = sdyalog;
        }

        /// <summary>
        /// Passes straight to Win32 DeleteFileW: nonzero means success, and on zero the reason is
        /// available from GetLastError.
        /// </summary>
        internal unsafe static int DeleteFile(char* lpFileName)
        {
            return DeleteFileW(lpFileName);
        }

        /// <summary>
        /// Passes straight to Win32 CopyFileW; a nonzero bFailIfExists makes the copy fail when
        /// lpNewFileName already exists.
        /// </summary>
        internal unsafe static int CopyFile(char* lpExistingFileName, char* lpNewFileName, int bFailIfExists)
        {
            return CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
        }

        /// <summary>
        /// Deletes the files directly in path whose names match "*_ad_*" followed by name, so name
        /// "x.dll" matches "a_ad_1x.dll". Each path is copied to unmanaged memory for DeleteFileW
        /// and freed right after, a failed delete is ignored and the loop moves on, and
        /// Directory.GetFiles throws if path does not exist.
        /// </summary>
        internal unsafe static void CleanAssemblyFiles(string path, string name)
        {
            string[] files = System.IO.Directory.GetFiles(path, "*_ad_*" + name);
            int i = 0;
            if (0 >= files.Length)
            {
                return;
            }
            do
            {
                char* file = StringToHGlobal(files[i]);
                DeleteFileW(file);
                FreeHGlobal(file);
                i = i + 1;
            }
            while (i < files.Length);
        }

        /// <summary>
        /// GetLastError is read before anything else runs. With fn "CopyFile", args "a, b" and
        /// error 2, err becomes "CopyFile(a, b) failed. GetLastError()=2".
        /// </summary>
        internal static void FormatLastError(string fn, string args, ref string err)
        {
            uint error = GetLastError();
            err = fn + "(" + args + ") failed. GetLastError()=" + error.ToString();
        }

        /// <summary>
        /// Nothing is escaped, so quotes inside msg stay as they are; a null msg gives a pair of
        /// quotes with nothing between them.
        /// </summary>
        internal static string Q(string msg)
        {
            return "\"" + msg + "\"";
        }

        /// <summary>
        /// A null dir stays null and a zero-length one becomes null. Otherwise
        /// Path.GetDirectoryName drops the last part: "C:\a\b.txt" and "C:\a\b" both give "C:\a",
        /// while "C:\a\b\" gives "C:\a\b".
        /// </summary>
        internal static string NormalizeDir(string dir)
        {
            if (dir != null)
            {
                if (dir.Length == 0)
                {
                    dir = null;
                }
                else
                {
                    dir = System.IO.Path.GetDirectoryName(dir);
                }
            }
            return dir;
        }

        /// <summary>
        /// Reads the whole file into memory and passes the bytes and name to LoadDataWorkspace.
        /// Close releases the file before loading starts, and the using disposes it again at the
        /// end of the method, which a closed FileStream allows.
        /// </summary>
        internal unsafe static void LoadWorkspace(sTelsalinInterfaces* sdyalog, string d_path, string name)
        {
            using System.IO.FileStream file = System.IO.File.OpenRead(d_path);
            byte[] bytes = new byte[(int)file.Length];
            file.Read(bytes, 0, (int)file.Length);
            file.Close();
            LoadDataWorkspace(sdyalog, bytes, name);
        }

        /// <summary>
        /// ws is used both as the library passed to LoadCachedLibrary and, through LoadWorkspace,
        /// as the file to read, with data as the workspace name. A failed load returns null and the
        /// error text is discarded, while an exception from LoadWorkspace propagates to the caller.
        /// </summary>
        internal unsafe static sTelsalinInterfaces* LoadDataLibrary(string ws, string data)
        {
            sTelsalinInterfaces* sdyalog = null;
            string error = null;
            HINSTANCE__* hDll = LoadCachedLibrary(tagISOLATION.ISOLATION_DEFAULT, 0, null, ws, null, ref error);
            if (null != hDll)
            {
                sdyalog = (sTelsalinInterfaces*)AllocAndInitSTelsalinForDLL(hDll);
                LoadWorkspace(sdyalog, ws, data);
            }
            return sdyalog;
        }

        /// <summary>
        /// The generated getter runs this.GetItem(col, name, typeof(type)), and the setter runs
        /// this.SetItem(col, name, value), so every access goes through btype's item methods by
        /// column index.
        /// </summary>
        internal static void EmitTypePropertyOverride(System.Reflection.Emit.TypeBuilder _TypeBuilder, System.Type btype, int col, string name, System.Type type)
        {
            System.Reflection.MethodInfo getTypeFromHandle = typeof(System.Type).GetMethod("GetTypeFromHandle");
            System.Reflection.Emit.PropertyBuilder property = _TypeBuilder.DefineProperty(name, System.Reflection.PropertyAttributes.None, type, null);
            // FamANDAssem and Family OR together to the value of MethodAttributes.Public, so both
            // accessors are public.
            System.Reflection.Emit.MethodBuilder getter = _TypeBuilder.DefineMethod("get_" + name, System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.SpecialName, type, null);
            System.Reflection.Emit.ILGenerator getterIL = getter.GetILGenerator();
            System.Type[] getItemArgs = new System.Type[3];
            getItemArgs[0] = typeof(int);
            getItemArgs[1] = typeof(string);
            getItemArgs[2] = typeof(System.Type);
            // btype must declare or inherit an instance GetItem(int, string, Type), of any
            // visibility. If none is found, getItem is null and Emit(Call, null) throws
            // ArgumentNullException while the type is being built.
            System.Reflection.MethodInfo getItem = btype.GetMethod("GetItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, null, getItemArgs, null);
            getterIL.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            getterIL.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, col);
            getterIL.Emit(System.Reflection.Emit.OpCodes.Ldstr, name);
            getterIL.Emit(System.Reflection.Emit.OpCodes.Ldtoken, type);
            getterIL.Emit(System.Reflection.Emit.OpCodes.Call, getTypeFromHandle);
            getterIL.Emit(System.Reflection.Emit.OpCodes.Call, getItem);
            // A value-type result comes back boxed as object and is unboxed and copied out; a
            // reference-type result is returned with no cast.
            if (type.IsValueType)
            {
                getterIL.Emit(System.Reflection.Emit.OpCodes.Unbox, type);
                getterIL.Emit(System.Reflection.Emit.OpCodes.Ldobj, type);
            }
            getterIL.Emit(System.Reflection.Emit.OpCodes.Ret);
            property.SetGetMethod(getter);
            System.Type[] setterArgs = new System.Type[1];
            setterArgs[0] = type;
            System.Reflection.Emit.MethodBuilder setter = _TypeBuilder.DefineMethod("set_" + name, System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.SpecialName, typeof(void), setterArgs);
            System.Reflection.Emit.ILGenerator setterIL = setter.GetILGenerator();
            System.Type[] setItemArgs = new System.Type[3];
            setItemArgs[0] = typeof(int);
            setItemArgs[1] = typeof(string);
            setItemArgs[2] = typeof(object);
            // The same rule holds here: btype must have an instance SetItem(int, string, object),
            // or Emit throws when given a null method.
            System.Reflection.MethodInfo setItem = btype.GetMethod("SetItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, null, setItemArgs, null);
            setterIL.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            setterIL.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, col);
            setterIL.Emit(System.Reflection.Emit.OpCodes.Ldstr, name);
            setterIL.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
            if (type.IsValueType)
            {
                // Value types are boxed to match SetItem's object parameter.
                setterIL.Emit(System.Reflection.Emit.OpCodes.Box, type);
            }
            setterIL.Emit(System.Reflection.Emit.OpCodes.Call, setItem);
            setterIL.Emit(System.Reflection.Emit.OpCodes.Ret);
            property.SetSetMethod(setter);
        }

        /// <summary>
        /// Looks for a type whose own public instance properties match prop_names by name in any
        /// order, each with the type at the same index in prop_types. For example, prop_names {"A",
        /// "B"} with types {int, string} match a type declaring B as string and A as int. Inherited
        /// properties are not counted.
        /// </summary>
        internal static System.Type SearchNameAndTypes(System.Type[] types, string[] prop_names, System.Type[] prop_types)
        {
            int i = 0;
            if (0 >= types.Length)
            {
                return null;
            }
            do
            {
                System.Type type = types[i];
                System.Reflection.PropertyInfo[] props = type.GetProperties(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                // The counts must be equal before names are compared, so a type with an extra
                // property never matches.
                if (props.Length == prop_names.Length)
                {
                    System.Collections.Generic.IList<string> names = prop_names;
                    int j = 0;
                    while (j < prop_names.Length)
                    {
                        int at = names.IndexOf(props[j].Name);
                        if (-1 == at || !props[j].PropertyType.Equals(prop_types[at]))
                        {
                            break;
                        }
                        j = j + 1;
                    }
                    // The loop reaches the end only when no property failed; a break leaves j
                    // below the count and the search moves on. With an empty prop_names, the first
                    // type that declares no public instance properties is returned.
                    if (j >= props.Length)
                    {
                        return type;
                    }
                }
                i = i + 1;
            }
            while (i < types.Length);
            return null;
        }

        /// <summary>
        /// Properties are numbered by their position in prop_names, and that number is the col
        /// passed to GetItem and SetItem.
        /// </summary>
        internal static void SetCustomPropertyDescriptor(System.Reflection.Emit.TypeBuilder _TypeBuilder, System.Type btype, string[] prop_names, System.Type[] prop_types)
        {
            System.Reflection.MethodInfo getTypeFromHandle = typeof(System.Type).GetMethod("GetTypeFromHandle");
            int col = 0;
            while (col < prop_names.Length)
            {
                EmitTypePropertyOverride(_TypeBuilder, btype, col, prop_names[col], prop_types[col]);
                col = col + 1;
            }
            // The type initializer builds one TelsalinRowPropertyDescriptor per generated type and
            // keeps it in a private static field, so all rows of that type share it.
            System.Reflection.Emit.ConstructorBuilder typeInitializer = _TypeBuilder.DefineTypeInitializer();
            System.Reflection.FieldInfo descriptor = _TypeBuilder.DefineField("_property_descriptor", typeof(Telsalin.Data.TelsalinRowPropertyDescriptor), System.Reflection.FieldAttributes.Private | System.Reflection.FieldAttributes.Static);
            System.Reflection.FieldInfo namesField = typeof(Telsalin.Data.TelsalinRowPropertyDescriptor).GetField("_prop_names", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            System.Reflection.FieldInfo typesField = typeof(Telsalin.Data.TelsalinRowPropertyDescriptor).GetField("_prop_types", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            System.Reflection.Emit.ILGenerator il = typeInitializer.GetILGenerator();
            // TelsalinRowPropertyDescriptor must have a public parameterless constructor, or
            // GetConstructor returns null and the emitted IL cannot be built.
            il.Emit(System.Reflection.Emit.OpCodes.Newobj, typeof(Telsalin.Data.TelsalinRowPropertyDescriptor).GetConstructor(TelsalinNet.Utils.EmptyTypeArray));
            il.Emit(System.Reflection.Emit.OpCodes.Stsfld, descriptor);
            il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, descriptor);
            il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, prop_names.Length);
            il.Emit(System.Reflection.Emit.OpCodes.Newarr, typeof(string));
            il.Emit(System.Reflection.Emit.OpCodes.Stfld, namesField);
            int i = 0;
            while (i < prop_names.Length)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, descriptor);
                il.Emit(System.Reflection.Emit.OpCodes.Ldfld, namesField);
                il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, i);
                il.Emit(System.Reflection.Emit.OpCodes.Ldstr, prop_names[i]);
                // Each element store needs the array, the index and the value on the stack in that
                // order, which is why the field is loaded again on every pass.
                il.Emit(System.Reflection.Emit.OpCodes.Stelem_Ref);
                i = i + 1;
            }
            il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, descriptor);
            il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, prop_names.Length);
            il.Emit(System.Reflection.Emit.OpCodes.Newarr, typeof(System.Type));
            il.Emit(System.Reflection.Emit.OpCodes.Stfld, typesField);
            int j = 0;
            while (j < prop_names.Length)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldsfld, descriptor);
                il.Emit(System.Reflection.Emit.OpCodes.Ldfld, typesField);
                il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, j);
                // Ldtoken followed by GetTypeFromHandle gives the Type at run time, the way typeof
                // does.
                il.Emit(System.Reflection.Emit.OpCodes.Ldtoken, prop_types[j]);
                il.Emit(System.Reflection.Emit.OpCodes.Call, getTypeFromHandle);
                il.Emit(System.Reflection.Emit.OpCodes.Stelem_Ref);
                j = j + 1;
            }
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            System.Reflection.Emit.MethodBuilder myProperties = _TypeBuilder.DefineMethod("MyProperties", System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.Virtual | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.SpecialName, typeof(Telsalin.Data.TelsalinRowPropertyDescriptor), TelsalinNet.Utils.EmptyTypeArray);
            // The new MyProperties overrides btype's method of that name and returns the shared
            // static descriptor.
            _TypeBuilder.DefineMethodOverride(myProperties, btype.GetMethod("MyProperties"));
            System.Reflection.Emit.ILGenerator myPropertiesIL = myProperties.GetILGenerator();
            myPropertiesIL.Emit(System.Reflection.Emit.OpCodes.Ldsfld, descriptor);
            myPropertiesIL.Emit(System.Reflection.Emit.OpCodes.Ret);
        }

            /// <summary>
            /// A null assembly returns null. Otherwise an existing matching type is reused; if none
            /// matches, the new type's name carries the count of types already present in hex, so
            /// name_root "Row" with 10 types gives "Row_0000000a", defined in its own new module
            /// "Row_0000000a_module".
            /// </summary>
            internal unsafe static System.Type MakeDataType(DATA_HANDLER_INFO* info, System.Type btype, System.Reflection.Emit.AssemblyBuilder assembly, string name_root, int nprops)
        {
            System.Type type = null;
            if (assembly != null)
            {
                System.Type[] types = assembly.GetTypes();
                string[] prop_names = null;
                System.Type[] prop_types = null;
                // GetPropsFromNames fills both arrays from info and nprops, and the search and the
                // emitted properties both use them.
                GetPropsFromNames(info, ref prop_names, ref prop_types, nprops);
                type = SearchNameAndTypes(types, prop_names, prop_types);
                if (null == type)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.AppendFormat("{0}_{1:x8}", name_root, types.Length);
                    string typeName = sb.ToString();
                    sb.Length = 0;
                    sb.AppendFormat("{0}_module", typeName);
                    string moduleName = sb.ToString();
                    System.Reflection.Emit.TypeBuilder typeBuilder = assembly.DefineDynamicModule(moduleName).DefineType(typeName, System.Reflection.TypeAttributes.Public, btype);
                    // The generated public constructor only calls btype's parameterless
                    // constructor, which must exist.
                    System.Reflection.Emit.ILGenerator il = typeBuilder.DefineConstructor(System.Reflection.MethodAttributes.Public, System.Reflection.CallingConventions.Standard, TelsalinNet.Utils.EmptyTypeArray).GetILGenerator();
                    il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                    il.Emit(System.Reflection.Emit.OpCodes.Call, btype.GetConstructor(TelsalinNet.Utils.EmptyTypeArray));
                    il.Emit(System.Reflection.Emit.OpCodes.Ret);
                    SetCustomPropertyDescriptor(typeBuilder, btype, prop_names, prop_types);
                    type = typeBuilder.CreateType();
                }
            }
            return type;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal static bool TelsalinInterpreter_CheckStillLoaded(Telsalin.TelsalinInterpreter interpreter)
        {
            // A null interpreter counts as still loaded.
            return interpreter == null || interpreter.IsLoaded();
        }

        /// <summary>
        /// These throw helpers never return normally; each raises the exception it builds.
        /// </summary>
        internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
        {
            throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
        }

        internal static void ThrowModuleLoadException(string errorMessage)
        {
            throw new ModuleLoadException(errorMessage);
        }

        internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
        {
            throw new ModuleLoadException(errorMessage, innerException);
        }

        /// <summary>
        /// Adds the handler to the shared ModuleUninitializer instance.
        /// </summary>
        internal static void AddModuleUninitializerHandler(System.EventHandler handler)
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool __scrt_is_safe_for_managed_code()
        {
            return __scrt_native_dllmain_reason > 1;
        }

        /// <summary>
        /// cookie is not read and the result is always 0.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal unsafe static int DoNothing(void * cookie)
        {
            System.GC.KeepAlive(int.MaxValue);
            return 0;
        }

        /// <summary>
        /// True when either part exists and is not yet initialized; the native part also requires
        /// __scrt_current_native_startup_state to be 0.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool NeedsInitialization()
        {
            return (HasPerProcess() && !initializedPerProcess) || (HasNative() && !initializedNative && __scrt_current_native_startup_state == 0);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal static bool NeedsUninitialization()
        {
            return uninitializationNeeded;
        }

        /// <summary>
        /// Each reset helper sets one static field to zero or false, independently of the others.
        /// </summary>
        internal static void ResetFirstCounter()
        {
            firstCounter = 0;
        }

        internal static void ResetSecondCounter()
        {
            secondCounter = 0;
        }

        internal static void ClearNativeFlag()
        {
            nativeFlag = false;
        }

        internal static void ResetFirstProgress()
        {
            firstProgress = 0;
        }

        internal static void ResetSecondProgress()
        {
            secondProgress = 0;
        }

        internal static void ResetThirdProgress()
        {
            thirdProgress = 0;
        }

        internal static void ResetFourthProgress()
        {
            fourthProgress = 0;
        }
    }
