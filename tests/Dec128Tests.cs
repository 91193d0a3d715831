/*
 * Tests the Dec128 decimal floating-point type. It covers arithmetic held to 34 significant
 * digits, equality and hashing that ignore the exponent, and midpoint rounding modes. It also
 * covers range-checked conversions, construction from decimal bits and from ulong, and
 * culture-aware parsing and formatting. The last test sends Dec128 and decimal values through the
 * APL Probe and checks that they return intact. D parses with the invariant culture, so results do
 * not depend on the machine's settings.
 */
using System;
using System.Globalization;
using Xunit;

namespace Telsalin.Tests
{
    public class Dec128Tests
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static Dec128 D(string s)
        {
            return Dec128.Parse(s, Inv);
        }

        [Fact]
        public void ArithmeticKeeps34Digits()
        {
            Dec128 third = new Dec128(1) / new Dec128(3);
            // One third keeps 34 threes, and times 3 that gives 34 nines rather than 1, which
            // shows the precision limit.
            Assert.Equal("0.9999999999999999999999999999999999", (third * 3).ToString(null, Inv));
            // 0.1 + 0.2 is exactly 0.3 here, as both operands are held in decimal.
            Assert.Equal("0.3", (D("0.1") + D("0.2")).ToString(null, Inv));
            Assert.Equal("-1.5", (D("2") - D("3.5")).ToString(null, Inv));
            // The remainder takes the dividend's sign: -7 is -3 × 2 plus -1.
            Assert.Equal("-1", (D("-7") % D("2")).ToString(null, Inv));
            Assert.Throws<DivideByZeroException>(() => D("1") / Dec128.Zero);
        }

        [Fact]
        public void EqualValuesCompareAndHashAlikeWhateverTheirExponents()
        {
            Assert.True(D("1.0") == D("1.00"));
            Assert.Equal(D("1.0").GetHashCode(), D("1.00").GetHashCode());
            Assert.True(D("1.0").Equals((object)D("1")));
            Assert.Equal(-1, Dec128.Compare(D("2"), D("2.01")));
            Assert.True(Dec128.MinValue < Dec128.MinusOne && Dec128.MinusOne < Dec128.Zero && Dec128.One < Dec128.MaxValue);
        }

        [Fact]
        public void RoundingFollowsTheMidpointMode()
        {
            Assert.Equal("2", Dec128.Round(D("2.5"), MidpointRounding.ToEven).ToString(null, Inv));
            Assert.Equal("3", Dec128.Round(D("2.5"), MidpointRounding.AwayFromZero).ToString(null, Inv));
            Assert.Equal("-1.24", Dec128.Round(D("-1.235"), 2, MidpointRounding.ToEven).ToString(null, Inv));
            // -1.235 is a midpoint at two places, yet both modes give -1.24. Away from zero moves
            // to -1.24, and to-even also picks 4, the even digit.
            Assert.Equal("-1.24", Dec128.Round(D("-1.235"), 2, MidpointRounding.AwayFromZero).ToString(null, Inv));
        }

        [Fact]
        public void ConversionsCheckTheirRange()
        {
            Dec128 big = D("12345678901234567890.123456789");
            Assert.Equal(12345678901234567890.123456789m, big.ToDecimal(null));
            // ToInt32 truncates toward zero, so -42.9 becomes -42.
            Assert.Equal(-42, Dec128.ToInt32(D("-42.9")));
            Assert.Equal(0.5, Dec128.ToDouble(D("0.5")));
            Assert.Throws<OverflowException>(() => Dec128.ToInt32(big));
            Assert.Throws<OverflowException>(() => Dec128.ToByte(D("-1")));
            // MaxValue lies beyond what System.Decimal can hold.
            Assert.Throws<OverflowException>(() => Dec128.MaxValue.ToDecimal(null));
        }

        [Fact]
        public void ConstructorsReadUnsignedWordsAndTheDecimalScale()
        {
            // Decimal's bits: three unsigned words, the scale dividing by a power of ten.
            int[] bits = decimal.GetBits(-79228162514264337593543950.335m);
            // The sign is the top bit of bits[3], so a negative int means a negative value. The
            // scale sits in bits 16 to 23 and is masked out with 0xFF after the shift.
            Assert.Equal(D("-79228162514264337593543950.335"), new Dec128(bits[0], bits[1], bits[2], bits[3] < 0, (short)((bits[3] >> 16) & 0xFF)));
            Assert.Equal(D("18446744073709551615"), new Dec128(ulong.MaxValue));
            Dec128 implicitly = ulong.MaxValue;
            Assert.Equal(D("18446744073709551615"), implicitly);
        }

        [Fact]
        public void ParseAndToStringRoundTrip()
        {
            Assert.Equal("12345678901234567890.123456789", D("12345678901234567890.123456789").ToString(null, Inv));
            Assert.Equal("1,234.50", D("1234.5").ToString("N2", Inv));
            Assert.Equal("1.235E+3", D("1234.5").ToString("E3", Inv));
            Assert.Equal("1E+6000", D("1E6000").ToString(null, Inv));
            // An exponent of 6000 is kept as it is, but 7000 is out of range and formats as
            // Infinity.
            Assert.Equal("Infinity", D("1E7000").ToString(null, Inv));
            Assert.Equal(D("-1234.5"), Dec128.Parse("-1.234,5", new CultureInfo("de-DE")));
            Assert.Throws<FormatException>(() => D("12a"));
            // With only AllowDecimalPoint, the e notation is not accepted.
            Assert.Throws<FormatException>(() => Dec128.Parse("1e5", NumberStyles.AllowDecimalPoint, Inv));
            Assert.Throws<ArgumentNullException>(() => D(null));
        }

        [Fact]
        public void DecimalsGoToAplAndBackAsDecimalFloats()
        {
            object[] r = (object[])Probe.Call("Echo", typeof(object[]), D("0.1000000000000000000000000000000001"), 79228162514264337593543950335m);
            Assert.Equal(D("0.1000000000000000000000000000000001"), r[0]);
            // A decimal comes back as a Dec128 when the result is an object array, so it is
            // converted back before comparing.
            Assert.Equal(79228162514264337593543950335m, Convert.ToDecimal(((Dec128)r[1]).ToDecimal(null)));
            Assert.Equal(1.5m, Probe.Call("Echo", typeof(decimal), 1.5m));
        }
    }
}
