using CrtImplementationDetails;
    internal partial class Module1
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool BignumLessThan(double_conversion.Bignum* a, double_conversion.Bignum* b)
        {
            return ((byte)((byte)(((byte)((BignumCompare(a, b) < 0 ? 1 : 0))) != 0 ? 1 : 0)) != 0);
        }

        internal unsafe static ulong DoubleAsUInt64(double_conversion.Double* a)
        {
            // This is the raw bit pattern of the first 8 bytes, not a numeric conversion.
            return (ulong)(*((long*)a));
        }

        internal unsafe static int DoubleExponent(double_conversion.Double* a)
        {
            ulong v0 = (ulong)(*((long*)a));
            // A zero exponent field means zero or a denormal; both use the smallest exponent, 1 -
            // 1075 = -1074.
            if (((byte)(((ulong)(v0 & 0x7ff0000000000000uL) == 0 ? 1 : 0)) != 0))
            {
                return -1074;
            }
            else
            {
                // IEEE 754 double: bits 52–62 hold the biased exponent. Subtracting 1075 (bias
                // 1023 plus 52 fraction bits) gives the power of two for the integer significand.
                // Example: 1.0 has biased exponent 1023, giving -52 with significand 2^52.
                return ((int)((uint)(v0 >> (int)52) & 2047)) + -1075;
            }
        }

        internal unsafe static ulong DoubleSignificand(double_conversion.Double* a)
        {
            ulong v1;
            ulong v0 = (ulong)(*((long*)a));
            v1 = v0 & 0xfffffffffffffuL;
            // Normal numbers get the implicit leading bit 2^52 added, and so do infinity and NaN,
            // whose exponent field is also nonzero. Zero and denormals keep the raw fraction.
            if (((byte)(((ulong)(v0 & 0x7ff0000000000000uL) == 0 ? 1 : 0)) == 0))
            {
                return v1 + 0x10000000000000uL;
            }
            return v1;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsDenormal(double_conversion.Double* a)
        {
            return ((byte)((byte)((((*((long*)a) & 0x7ff0000000000000L) == 0x0L) ? 1 : 0) != 0 ? 1 : 0)) != 0);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleLowerBoundaryIsCloser(double_conversion.Double* a)
        {
            int v1;
            // This is true only for an exact power of two above the smallest exponent. Its
            // fraction bits are zero, so the gap to the next lower double is half the gap above.
            // Zero and values at exponent -1074 return false.
            if (((byte)((byte)(((*((long*)a) & 0xfffffffffffffL) == 0x0L) ? 1 : 0)) != 0) && (DoubleExponent(a) != -1074))
            {
                v1 = 1;
            }
            else
            {
                v1 = 0;
            }

            return (v1 != 0);
        }

        internal unsafe static uint SingleAsUInt32(double_conversion.Single* a)
        {
            return (uint)(*((int*)a));
        }

        internal unsafe static int SingleExponent(double_conversion.Single* a)
        {
            uint v0 = (uint)(*((int*)a));
            // A zero exponent field means zero or a denormal, both at 1 - 150 = -149.
            if (((byte)(((v0 & 0x7f800000) == 0 ? 1 : 0)) != 0))
            {
                return -149;
            }
            else
            {
                // Single: bits 23–30 hold the biased exponent, and 150 is bias 127 plus 23
                // fraction bits. Example: 1.0f has biased exponent 127, giving -23 with
                // significand 2^23.
                return ((int)(((int)((v0 & 2147483647u) >> (int)23)) & 255)) + -150;
            }
        }

        internal unsafe static uint SingleSignificand(double_conversion.Single* a)
        {
            uint v1;
            uint v0 = (uint)(*((int*)a));
            v1 = v0 & 8388607;
            // Normal values get the implicit bit 2^23 (8388608) added; 8388607 masks the 23
            // fraction bits.
            if (((byte)(((v0 & 0x7f800000) == 0 ? 1 : 0)) == 0))
            {
                return v1 + 8388608;
            }
            return v1;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool SingleIsDenormal(double_conversion.Single* a)
        {
            return ((byte)((byte)(((*((int*)a) & 0x7f800000) == 0) ? 1 : 0)) != 0);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool SingleLowerBoundaryIsCloser(double_conversion.Single* a)
        {
            int v1;
            // Same rule as the double version: a power of two with zero fraction bits, not at the
            // smallest exponent.
            if (((byte)((byte)((((*((int*)a) & 8388607) == 0) ? 1 : 0) != 0 ? 1 : 0))) != 0 && (SingleExponent(a) != -149))
            {
                v1 = 1;
            }
            else
            {
                v1 = 0;
            }

            return (v1 != 0);
        }

        internal static int NormalizeExponent(ulong significand, int exponent)
        {
            // Only exponent is returned; the doubled significand is a local copy. A zero
            // significand never sets bit 52, so the input must be nonzero. Example: significand 1
            // with exponent -1074 takes 52 doublings and returns -1126.
            if (((byte)(((significand & 0x10000000000000uL) == 0 ? 1 : 0)) != 0))
            {
                do
                {
                    significand = significand * 2;
                    exponent = exponent + -1;
                }
                while (((byte)(((significand & 0x10000000000000uL) == 0 ? 1 : 0)) != 0));
            }
            return exponent;
        }

        internal static int EstimatePower(int exponent)
        {
            // 0.30102999566398114 is log10(2). For a significand normalized to 53 bits, exponent +
            // 52 is the power of two of its leading bit, so the result estimates the decimal
            // exponent. Subtracting 1e-10 keeps exact integer products from rounding up. Examples:
            // 1.0 has exponent -52, giving ceil(0 - 1e-10) = 0; 1000.0 normalized has exponent
            // -43, giving ceil(2.709...) = 3.
            return ((int)System.Math.Ceiling(System.Convert.ToDouble(((exponent + 52) * 0.30102999566398114)) - 1.0E-10));
        }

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

        internal unsafe static void InitialScaledStartValues(ulong significand, int exponent, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool lower_boundary_is_closer, int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool need_boundary_deltas, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            // The branch depends on the sign of exponent and, for negative exponents, on the sign
            // of estimated_power.
            if (exponent >= 0)
            {
                InitialScaledStartValuesPositiveExponent(significand, exponent, estimated_power, need_boundary_deltas, numerator, denominator, delta_minus, delta_plus);
            }
            else if (estimated_power >= 0)
            {
                // These are the same steps as
                // InitialScaledStartValuesNegativeExponentPositivePower, written inline; a change
                // to one must be made to the other.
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
                BignumShiftLeft(denominator, 1);
                BignumShiftLeft(numerator, 1);
                BignumShiftLeft(delta_plus, 1);
            }
        }

        internal unsafe static void FixupMultiply10(int estimated_power, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool is_even, int* decimal_point, double_conversion.Bignum* numerator, double_conversion.Bignum* denominator, double_conversion.Bignum* delta_minus, double_conversion.Bignum* delta_plus)
        {
            bool v2;
            // is_even decides whether reaching the bound exactly counts: with an even significand
            // the test is BignumPlusCompare(...) >= 0, otherwise it is > 0.
            if (is_even)
            {
                int v3;
                if (BignumPlusCompare(numerator, delta_plus, denominator) < 0)
                {
                    v3 = 0;
                }
                else
                {
                    v3 = 1;
                }

                v2 = ((byte)v3) != 0;
            }
            else
            {
                v2 = ((byte)(BignumPlusCompare(numerator, delta_plus, denominator) > 0 ? 1 : 0)) != 0;
            }
            // If the test passes, decimal_point is one more than the estimate. Otherwise
            // decimal_point stays at the estimate, and numerator and the deltas are each passed to
            // BignumMultiplyByUInt32 with 10.
            if (v2)
            {
                *decimal_point = estimated_power + 1;
            }
            else
            {
                *decimal_point = estimated_power;
                BignumMultiplyByUInt32(numerator, 10);
                if (((byte)(((BignumCompare(delta_minus, delta_plus) == 0) ? 1 : 0)) != 0))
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

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsSpecial(double_conversion.Double* a)
        {
            // An all-ones exponent field covers both infinities and every NaN.
            return ((byte)((byte)((((*((long*)a) & 0x7ff0000000000000L) == 0x7ff0000000000000L) ? 1 : 0) != 0 ? 1 : 0)) != 0);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsNan(double_conversion.Double* a)
        {
            ulong v0 = (ulong)(*((long*)a));
            int v1;
            if (((byte)(((v0 & 0xfffffffffffffuL) == 0 ? 1 : 0)) != 0))
            {
                v1 = 0;
            }
            else
            {
                v1 = 1;
            }
            int v3;
            // A NaN needs an all-ones exponent and a nonzero fraction; with a zero fraction the
            // value is an infinity.
            if (((byte)((byte)(((((v0 & 0x7ff0000000000000uL) == 0x7ff0000000000000uL) ? 1 : 0) & v1) == 0 ? 1 : 0)) != 0)) 
            {
                v3 = 0;
            }
            else
            {
                v3 = 1;
            }
            return ((byte)v3) != 0;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool DoubleIsInfinite(double_conversion.Double* a)
        {
            // Masking off the sign bit lets +∞ and -∞ both match. NaN fails because its fraction
            // is nonzero.
            return ((byte)((byte)((((*((long*)a) & 0x7fffffffffffffffL) == 0x7ff0000000000000L) ? 1 : 0) != 0 ? 1 : 0)) != 0);
        }

        internal unsafe static int DoubleSign(double_conversion.Double* a)
        {
            int v1 = 1;
            // Only the sign bit is read, so -0.0, and any NaN with the sign bit set, give -1.
            if (((*((long*)a) & unchecked((long)(0x8000000000000000uL))) != 0x0L))
            {
                v1 = -v1;
            }
            return v1;
        }

        internal static double_conversion.BignumDtoaMode DtoaToBignumDtoaMode(double_conversion.DoubleToStringConverter.DtoaMode dtoa_mode)
        {
            // Unrecognized modes fall through to SHORTEST.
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

        internal static int MaxInt(int a, int b)
        {
            int v1;
            if (a >= b)
            {
                v1 = a;
            }
            else
            {
                v1 = b;
            }
            return v1;
        }

        /// <summary>
        /// The first 8 bytes of a DiyFp are treated as its f; the subtraction is unchecked and
        /// wraps on overflow.
        /// </summary>
        internal unsafe static void DiyFpSubtract(double_conversion.DiyFp* a, double_conversion.DiyFp* other)
        {
            *((long*)a) = *((long*)a) - *((long*)other);
        }

        internal unsafe static ulong DiyFpF(double_conversion.DiyFp* a)
        {
            return (ulong)(*((long*)a));
        }

        internal unsafe static void DiyFpSetF(double_conversion.DiyFp* a, ulong new_value)
        {
            *((long*)a) = (long)(new_value);
        }

        internal static decimal DecfToDecimal(BID_UINT128 s)
        {
            Telsalin.Dec128 v1 = new Telsalin.Dec128((global::BID_UINT128)s);
            Telsalin.Dec128 v0 = v1;
            return v0.ToDecimal(null);
        }

        internal static decimal DecfToDecimal([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
        {
            int v2;
            // false converts as 0 and true as 1.
            if (!(b))
            {
                v2 = 0;
            }
            else
            {
                v2 = 1;
            }
            Telsalin.Dec128 v1;
            int v3 = v2;
            v1 = new Telsalin.Dec128((int)v3);
            Telsalin.Dec128 v0 = v1;
            return v0.ToDecimal(null);
        }

        internal static double DecfToDouble(BID_UINT128 x)
        {
            return decf_to_double((global::BID_UINT128)x);
        }
        
        internal static float DecfToSingle(BID_UINT128 x)
        {
            // The value passes through double before narrowing to float.
            return ((float)(System.Convert.ToDouble(decf_to_double((global::BID_UINT128)x))));
        }

        internal static double DecfToDouble([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
        {
            return decf_to_double(decf_from_int32(b ? 1 : 0));
        }

        internal static float DecfToSingle([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
        {
            return ((float)(System.Convert.ToDouble(decf_to_double(decf_from_int32(b ? 1 : 0)))));
        }

        internal static object DecfToDec128(BID_UINT128 d)
        {
            Telsalin.Dec128 v0 = new Telsalin.Dec128(d);
            return (object)v0;
        }

        internal unsafe static int _SenseSearch(sTelsalinInterfaces* sdyalog, AssemblyCache ac, LOCALP* lp, string[] namespaces, string sName)
        {
            int v4;
            string v1;
            string v3;
            System.Collections.Generic.List<string> v5;
            string[] v6;
            try
            {
                v5 = new System.Collections.Generic.List<string>();

                // No namespace list searches sName unqualified once.
                v6 = namespaces ?? new string[1];
                v4 = 0;
                while (v4 < v6.Length)
                {
                    v3 = v6[v4];
                    v1 = "";
                    // A namespace is used as a prefix only when the cache knows it. A null, empty
                    // or unknown entry searches sName unqualified, so one call can run the same
                    // unqualified search more than once.
                    if ((!(string.IsNullOrEmpty(v3)) && (ac.ContainsNamespace(v3) != false)))
                    {
                        v1 = v1 + v3 + ".";
                    }
                    ac.SearchPartialMatch(v1 + sName, v5);
                    v4 = v4 + 1;
                }
                *((long*)lp) = ObjectListToPock<string>(sdyalog, v5);
                // Matches from all namespaces go into one list, which reaches the caller through
                // lp; the count is returned.
                return v5.Count;
            }
            catch (System.Exception)
            {
            }
            // Any exception yields 0 and leaves lp unwritten, so 0 can mean no matches or a
            // failure.
            return (int)0;
        }

        internal unsafe static int _SenseSearch(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* cp)
        {
            char[] v0;
            string[] v2;
            int v4;
            try
            {
                AssemblyCache v1;
                string v3 = new string(cp);
                v2 = null;
                // quns is split on commas only. Entries are not trimmed, so spaces around commas
                // become part of a namespace.
                if ((quns != null))
                {
                    string v5 = new string(quns);
                    v0 = new char[1];
                    v0[0] = ',';
                    v2 = v5.Split(v0);
                }
                // A null cache handle returns 0 without searching.
                if (ac != null)
                {
                    v1 = (AssemblyCache)GetSavedObject(ac);
                    v4 = _SenseSearch(sdyalog, v1, lp, v2, v3);
                    return v4;
                }
            }
            catch (System.Exception)
            {
            }
            return (int)0;
        }

        internal unsafe static int _GetMembers(sTelsalinInterfaces* sdyalog, System.Type t, System.Reflection.MemberTypes mTypes, LOCALP* lp, System.Reflection.BindingFlags bFlags, string sPattern)
        {
            try
            {
                System.Collections.Generic.List<string> v0 = new System.Collections.Generic.List<string>();
                AssemblyMetaDataCache.GetMembers(t, mTypes, bFlags, sPattern, v0);
                *((long*)lp) = ObjectListToPock<string>(sdyalog, v0);
            }
            catch (System.Exception)
            {
            }
            // The result is 0 whether members were found or an exception was swallowed; the list
            // reaches the caller only through lp.
            return (int)0;
        }

        internal unsafe static int _GetMembers(sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp)
        {
            System.Reflection.MemberTypes v0;
            System.Reflection.BindingFlags v1;
            int v11;
            try
            {
                System.Type v2;
                object v3 = GetSavedObject(handle);
                v2 = GetSavedType(v3, type);
                v1 = System.Reflection.BindingFlags.Default;
                // An unresolved type returns 0 and leaves lp unwritten.
                if ((System.Type)null == v2)
                {
                    v11 = 0;
                    return v11;
                }
                v0 = 0;
                // Public static members, including inherited statics through FlattenHierarchy, are
                // always searched; the flags below only add to this.
                v1 = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy;
                System.Reflection.MemberTypes v5;
                // classes is a bit set: 8 selects methods, 4 selects fields and properties, 256
                // selects events. With none of these set, MemberTypes is 0.
                if (((classes & 8) == 0 ? 1 : 0) != 0)
                {
                    v5 = v0;
                }
                else
                {
                    v5 = (System.Reflection.MemberTypes.Method);
                }
                v0 = v5;
                if ((classes & 4) != 0)
                {
                    v0 = v0 | (System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property);
                }
                if ((0 != (classes & 256)))
                {
                    v0 = v0 | (System.Reflection.MemberTypes.Event);
                }
                System.Reflection.BindingFlags v7;
                if (NonPublic == 0)
                {
                    v7 = v1;
                }
                else
                {
                    v7 = (System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy);
                }
                v1 = v7;
                // Instance members are added when the handle resolves to an object, or, with no
                // object, when the sign bit of classes is set.
                if (((object)((object)(v3)) != null) || ((classes & int.MinValue) != 0))
                {
                    v1 = v1 | (System.Reflection.BindingFlags.Instance);
                }
                string v8 = new string(cp);
                v11 = _GetMembers(sdyalog, v2, v0, lp, v1, v8);
                return v11;
            }
            catch (System.Exception)
            {
            }
            return (int)0;
        }

        internal unsafe static void DataMarkupSetHostSTelsalin(sTelsalinInterfaces* sdyalog)
        {
            // One static slot is shared by all markup; the last call wins.
            Telsalin.Markup.MarkupBase.host_sdyalog = sdyalog;
        }

        internal unsafe static int DeleteFile(char* lpFileName)
        {
            // Win32 BOOL: nonzero on success, 0 on failure, with the reason in GetLastError.
            return DeleteFileW(lpFileName);
        }

        /// <summary>
        /// A nonzero bFailIfExists makes the copy fail when lpNewFileName already exists.
        /// </summary>
        internal unsafe static int CopyFile(char* lpExistingFileName, char* lpNewFileName, int bFailIfExists)
        {
            return CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
        }

        internal unsafe static void CleanAssemblyFiles(string path, string name)
        {
            int v0;
            // This deletes every top-level file in path whose name contains "_ad_" and ends with
            // name. Directory.GetFiles throws if path does not exist. Each path goes to
            // DeleteFileW as an HGlobal copy that is freed right after. A failed delete is ignored
            // and the loop continues.
            string[] v1 = System.IO.Directory.GetFiles(path, "*_ad_*" + name);
            v0 = 0;
            if (0 >= v1.Length)
            {
                return;
            }
            do
            {
                char* v2 = StringToHGlobal(v1[v0]);
                DeleteFileW(v2);
                FreeHGlobal(v2);
                v0 = v0 + 1;
            }
            while (v0 < v1.Length);
        }

        internal static void FormatLastError(string fn, string args, ref string err)
        {
            // GetLastError is read first, before any other call can overwrite the thread's last
            // error code.
            uint v0 = GetLastError();
            err = fn + "(" + args + ") failed. GetLastError()=" + v0.ToString();
        }

        internal static string Q(string msg)
        {
            // msg goes between double quotes as it is; a null msg gives just the two quote
            // characters.
            string v1 = "\"";
            return v1 + msg + v1;
        }

        internal static string NormalizeDir(string dir)
        {
            // null stays null and an empty string becomes null. Anything else is cut to its parent
            // by Path.GetDirectoryName, e.g. "C:\app\ws.dws" becomes "C:\app", so a directory path
            // without a trailing separator loses its last component.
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

        internal unsafe static void LoadWorkspace(sTelsalinInterfaces* sdyalog, string d_path, string name)
        {
            using System.IO.FileStream v0 = System.IO.File.OpenRead(d_path);
            // The whole file is read into one buffer sized from Length, so the file length must
            // fit in an int.
            byte[] v1 = new byte[((int)v0.Length)];
            v0.Read(v1, 0, (int)v0.Length);
            v0.Close();
            LoadDataWorkspace(sdyalog, v1, name);
        }

        internal unsafe static sTelsalinInterfaces* LoadDataLibrary(string ws, string data)
        {
            sTelsalinInterfaces* v0;
            HINSTANCE__* v1;
            string v2 = null;
            v0 = null;
            // ws is both the library path given to LoadCachedLibrary and the workspace file read
            // by LoadWorkspace. If the library does not load, the method returns null and no
            // workspace is read.
            v1 = LoadCachedLibrary(tagISOLATION.ISOLATION_DEFAULT, 0, null, ws, null, ref v2);
            if ((null != v1))
            {
                v0 = (sTelsalinInterfaces*)AllocAndInitSTelsalinForDLL(v1);
                LoadWorkspace(v0, ws, data);
            }
            return v0;
        }

        internal static void EmitTypePropertyOverride(System.Reflection.Emit.TypeBuilder _TypeBuilder, System.Type btype, int col, string name, System.Type type)
        {
            System.Reflection.Emit.ILGenerator v0;
            System.Reflection.Emit.ILGenerator v1;
            System.Type[] v2;
            System.Type[] v3;
            System.Reflection.Emit.MethodBuilder v4;
            System.Type[] v5;
            System.Reflection.Emit.MethodBuilder v6;
            System.Reflection.Emit.PropertyBuilder v7;
            System.Reflection.MethodInfo v8;
            System.Reflection.MethodInfo v9;
            System.Reflection.MethodInfo v10 = typeof(System.Type).GetMethod("GetTypeFromHandle");
            v7 = _TypeBuilder.DefineProperty(name, System.Reflection.PropertyAttributes.None, type, null);
            // FamANDAssem | Family together equal MethodAttributes.Public, so the accessor is
            // public; SpecialName marks it as the get_ accessor of the property defined above.
            v6 = _TypeBuilder.DefineMethod("get_" + name, System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.SpecialName, type, null);
            v0 = v6.GetILGenerator();
            v3 = new System.Type[3];
            v3[0] = typeof(int);
            v3[1] = typeof(string);
            v3[2] = typeof(System.Type);
            // btype must declare or inherit an instance GetItem(int, string, Type), of any
            // visibility. If none is found, v9 is null and Emit(Call, null) throws
            // ArgumentNullException while the type is being built.
            v9 = btype.GetMethod("GetItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, null, v3, null);
            v0.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            v0.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, col);
            v0.Emit(System.Reflection.Emit.OpCodes.Ldstr, name);
            // Ldtoken followed by GetTypeFromHandle pushes the property's Type as an object, so
            // GetItem receives col, name and type as its three arguments.
            v0.Emit(System.Reflection.Emit.OpCodes.Ldtoken, type);
            v0.Emit(System.Reflection.Emit.OpCodes.Call, v10);
            v0.Emit(System.Reflection.Emit.OpCodes.Call, v9);
            // GetItem returns object. A value type is unboxed and copied out with Ldobj so the
            // getter returns the value itself; reference types are returned without a cast.
            if (type.IsValueType)
            {
                v0.Emit(System.Reflection.Emit.OpCodes.Unbox, type);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldobj, type);
            }
            v0.Emit(System.Reflection.Emit.OpCodes.Ret);
            v7.SetGetMethod(v6);
            v5 = new System.Type[1];
            v5[0] = type;
            v4 = _TypeBuilder.DefineMethod("set_" + name, System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.SpecialName, typeof(void), v5);
            v1 = v4.GetILGenerator();
            v2 = new System.Type[3];
            v2[0] = typeof(int);
            v2[1] = typeof(string);
            v2[2] = typeof(object);
            v8 = btype.GetMethod("SetItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.FlattenHierarchy, null, v2, null);
            v1.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            v1.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, col);
            v1.Emit(System.Reflection.Emit.OpCodes.Ldstr, name);
            v1.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
            // SetItem takes object, so value types are boxed first and reference values pass
            // through unchanged.
            if (type.IsValueType)
            {
                v1.Emit(System.Reflection.Emit.OpCodes.Box, type);
            }
            v1.Emit(System.Reflection.Emit.OpCodes.Call, v8);
            v1.Emit(System.Reflection.Emit.OpCodes.Ret);
            v7.SetSetMethod(v4);
        }

        internal static System.Type SearchNameAndTypes(System.Type[] types, string[] prop_names, System.Type[] prop_types)
        {
            int v2;
            int v0 = 0;
            if (0 >= types.Length)
            {
                return (System.Type)null;
            }
            do
            {
                System.Reflection.PropertyInfo[] v1;
                int v3;
                System.Type v4 = types[v0];
                // Only public instance properties declared on the type itself count, so btype's
                // own properties never take part in the match.
                v1 = v4.GetProperties(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                // A match needs the same count, and every declared property name must appear in
                // prop_names with an equal type at that position. Order does not matter: declared
                // (B:int, A:string) matches names [A, B] with types [string, int].
                if (v1.Length == prop_names.Length)
                {
                    System.Collections.Generic.IList<string> v5 = prop_names;
                    v2 = 0;
                    while (v2 < prop_names.Length)
                    {
                        // IndexOf returns the first occurrence, so with duplicate names only the
                        // first entry's type is compared.
                        v3 = v5.IndexOf(v1[v2].Name);
                        if (-1 == v3 || (!(v1[v2].PropertyType.Equals(prop_types[v3])) != false))
                        {
                            break;
                        }
                        v2 = v2 + 1;
                    }
                    // The loop reaches the end only when no property failed; a break leaves v2
                    // below the count and the search moves on. With an empty prop_names, the first
                    // type that declares no public instance properties is returned.
                    if (v2 >= v1.Length)
                    {
                        return v4;
                    }
                }
                v0 = v0 + 1;
            }
            while (v0 < types.Length);
            return (System.Type)null;
        }

        internal static void SetCustomPropertyDescriptor(System.Reflection.Emit.TypeBuilder _TypeBuilder, System.Type btype, string[] prop_names, System.Type[] prop_types)
        {
            System.Reflection.Emit.ILGenerator v0;
            System.Reflection.FieldInfo v1;
            int v2;
            int v3;
            int v4;
            System.Reflection.Emit.ILGenerator v5;
            System.Reflection.Emit.MethodBuilder v6;
            System.Reflection.FieldInfo v7;
            System.Reflection.FieldInfo v8;
            System.Reflection.MethodInfo v9 = typeof(System.Type).GetMethod("GetTypeFromHandle");
            v2 = 0;
            // Each property's column number is its index in prop_names, and prop_types must be at
            // least as long as prop_names.
            while (v2 < prop_names.Length)
            {
                EmitTypePropertyOverride(_TypeBuilder, btype, v2, prop_names[v2], prop_types[v2]);
                v2 = v2 + 1;
            }
            // The type initializer builds one TelsalinRowPropertyDescriptor per generated type and
            // keeps it in a private static field, so all rows of that type share it.
            System.Reflection.Emit.ConstructorBuilder v10 = _TypeBuilder.DefineTypeInitializer();
            v1 = _TypeBuilder.DefineField("_property_descriptor", typeof(Telsalin.Data.TelsalinRowPropertyDescriptor), System.Reflection.FieldAttributes.Private | System.Reflection.FieldAttributes.Static);
            v8 = typeof(Telsalin.Data.TelsalinRowPropertyDescriptor).GetField("_prop_names", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            v7 = typeof(Telsalin.Data.TelsalinRowPropertyDescriptor).GetField("_prop_types", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            v0 = v10.GetILGenerator();
            v0.Emit(System.Reflection.Emit.OpCodes.Newobj, typeof(Telsalin.Data.TelsalinRowPropertyDescriptor).GetConstructor(TelsalinNet.Utils.EmptyTypeArray));
            v0.Emit(System.Reflection.Emit.OpCodes.Stsfld, v1);
            v0.Emit(System.Reflection.Emit.OpCodes.Ldsfld, v1);
            v0.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, prop_names.Length);
            v0.Emit(System.Reflection.Emit.OpCodes.Newarr, typeof(string));
            v0.Emit(System.Reflection.Emit.OpCodes.Stfld, v8);
            // Names and types are built into the IL as constants, in the same order as the col
            // indexes given to EmitTypePropertyOverride. Index i of _prop_names and _prop_types
            // therefore describes the property whose getter passes col i. Changing the arrays
            // after this call does not affect the built type.
            v3 = 0;
            while (v3 < prop_names.Length)
            {
                v0.Emit(System.Reflection.Emit.OpCodes.Ldsfld, v1);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldfld, v8);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, v3);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldstr, prop_names[v3]);
                v0.Emit(System.Reflection.Emit.OpCodes.Stelem_Ref);
                v3 = v3 + 1;
            }
            v0.Emit(System.Reflection.Emit.OpCodes.Ldsfld, v1);
            v0.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, prop_names.Length);
            v0.Emit(System.Reflection.Emit.OpCodes.Newarr, typeof(System.Type));
            v0.Emit(System.Reflection.Emit.OpCodes.Stfld, v7);
            v4 = 0;
            while (v4 < prop_names.Length)
            {
                v0.Emit(System.Reflection.Emit.OpCodes.Ldsfld, v1);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldfld, v7);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, v4);
                v0.Emit(System.Reflection.Emit.OpCodes.Ldtoken, prop_types[v4]);
                v0.Emit(System.Reflection.Emit.OpCodes.Call, v9);
                v0.Emit(System.Reflection.Emit.OpCodes.Stelem_Ref);
                v4 = v4 + 1;
            }
            v0.Emit(System.Reflection.Emit.OpCodes.Ret);
            // Virtual is needed for DefineMethodOverride to bind this method to
            // btype.MyProperties; the access bits again equal Public.
            v6 = _TypeBuilder.DefineMethod("MyProperties", System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.Virtual | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.SpecialName, typeof(Telsalin.Data.TelsalinRowPropertyDescriptor), TelsalinNet.Utils.EmptyTypeArray);
            _TypeBuilder.DefineMethodOverride(v6, btype.GetMethod("MyProperties"));
            v5 = v6.GetILGenerator();
            v5.Emit(System.Reflection.Emit.OpCodes.Ldsfld, v1);
            v5.Emit(System.Reflection.Emit.OpCodes.Ret);
        }

            internal unsafe static System.Type MakeDataType(DATA_HANDLER_INFO* info, System.Type btype, System.Reflection.Emit.AssemblyBuilder assembly, string name_root, int nprops)
        {
            System.Text.StringBuilder v3;
            System.Type v0;
            System.Reflection.Emit.ILGenerator v1;
            System.Reflection.Emit.TypeBuilder v2;
            string[] v4;
            System.Type[] v5 = null;
            v4 = null;
            v0 = null;
            // A null assembly returns null without reading info.
            if ((assembly != null))
            {
                string v6;
                System.Type[] v7 = assembly.GetTypes();
                v5 = null;
                v4 = null;
                GetPropsFromNames(info, ref v4, ref v5, nprops);
                // An existing type with the same property names and types is reused, so a repeated
                // shape adds no new module or type.
                v0 = SearchNameAndTypes(v7, v4, v5);
                if (null == v0)
                {
                    v3 = new System.Text.StringBuilder();
                    // The suffix is the assembly's current type count in eight hex digits. For
                    // example, name_root "Row" with 26 types gives "Row_0000001a" and module
                    // "Row_0000001a_module". Names stay distinct only while each call adds a type
                    // before the next call runs.
                    v3.AppendFormat("{0}_{1:x8}", name_root, v7.Length);
                    v6 = v3.ToString();
                    v3.Length = 0;
                    v3.AppendFormat("{0}_module", v6);
                    string v8 = v3.ToString();
                    v2 = assembly.DefineDynamicModule(v8).DefineType(v6, System.Reflection.TypeAttributes.Public, btype);
                    v1 = v2.DefineConstructor(System.Reflection.MethodAttributes.Public, System.Reflection.CallingConventions.Standard, TelsalinNet.Utils.EmptyTypeArray).GetILGenerator();
                    v1.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                    // The generated parameterless constructor only chains to btype's public
                    // parameterless constructor. GetConstructor returns null if btype has none,
                    // and Emit then throws.
                    v1.Emit(System.Reflection.Emit.OpCodes.Call, btype.GetConstructor(TelsalinNet.Utils.EmptyTypeArray));
                    v1.Emit(System.Reflection.Emit.OpCodes.Ret);
                    SetCustomPropertyDescriptor(v2, btype, v4, v5);
                    v0 = v2.CreateType();
                }
            }
            return v0;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal static bool TelsalinInterpreter_CheckStillLoaded(Telsalin.TelsalinInterpreter interpreter)
        {
            bool v0;
            // A null interpreter counts as still loaded.
            if (interpreter != null)
            {
                v0 = interpreter.IsLoaded();
            }
            else
            {
                v0 = true;
            }
            return v0;
        }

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

        internal static void AddModuleUninitializerHandler(System.EventHandler handler)
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool __scrt_is_safe_for_managed_code()
        {
            int v1;
            // DllMain reasons 0 and 1 are process detach and process attach; only the later thread
            // reasons report true.
            if (__scrt_native_dllmain_reason <= 1)
            {
                v1 = 0;
            }
            else
            {
                v1 = 1;
            }

            return v1 != 0;
        }

        [System.Security.SecuritySafeCritical]
        internal unsafe static int DoNothing(void * cookie)
        {
            System.GC.KeepAlive(int.MaxValue);
            return (int)0;
        }

        [System.Security.SecuritySafeCritical]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal unsafe static bool NeedsInitialization()
        {
            int v1;
            if (((byte)(((((byte)((HasPerProcess() ? 1 : 0)) != 0) && !(initializedPerProcess)) || (((byte)((HasNative() ? 1 : 0)) != 0) && !(initializedNative)) && (__scrt_current_native_startup_state == 0)) ? 1 : 0)) != 0)
            {
                v1 = 1;
            }
            else
            {
                v1 = 0;
            }

            return ((byte)v1) != 0;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal static bool NeedsUninitialization()
        {
            return uninitializationNeeded;
        }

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
