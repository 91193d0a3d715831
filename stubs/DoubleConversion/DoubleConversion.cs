// Replacement for the double-conversion library: the types Module1 uses (namespace
// double_conversion) and the Bignum operations it calls. A Bignum holds
// its value in 28-bit bigits, least significant first, times 2^(28 * exponent_).
using System;

namespace double_conversion
{
	/// <summary>
	/// A pointer and a length (Vector&lt;T&gt;).
	/// </summary>
	internal unsafe struct Vector
	{
		public void* start_;
		public int length_;
	}

	/// <summary>
	/// Vector&lt;char&gt;: its first 8 bytes are the start pointer.
	/// </summary>
	internal unsafe struct CharVector
	{
		public byte* start_;
		public int length_;
	}

	/// <summary>
	/// A character buffer (its Vector flattened into buffer_start_/buffer_length_) and the write
	/// position.
	/// </summary>
	internal unsafe struct StringBuilder
	{
		public byte* buffer_start_;
		public int buffer_length_;
		public int position_;
	}

	internal struct Double
	{
		public ulong d64_;
	}

	internal struct Single
	{
		public uint d32_;
	}

	internal struct DiyFp
	{
		public ulong f_;
		public int e_;
	}

	internal enum BignumDtoaMode
	{
		SHORTEST,
		SHORTEST_SINGLE,
		FIXED,
		PRECISION
	}

	internal class DoubleToStringConverter
	{
		internal enum DtoaMode
		{
			SHORTEST,
			SHORTEST_SINGLE,
			FIXED,
			PRECISION
		}
	}

	internal unsafe struct Bignum
	{
		internal const int kBigitSize = 28;
		internal const uint kBigitMask = (1u << kBigitSize) - 1;
		internal const int kBigitCapacity = 128;

		public fixed uint bigits_buffer_[kBigitCapacity];
		public Vector bigits_;
		public int used_digits_;
		public int exponent_;
	}
}

internal partial class Module1
{
	static unsafe uint* Bigits(double_conversion.Bignum* b)
	{
		b->bigits_.start_ = b->bigits_buffer_;
		b->bigits_.length_ = double_conversion.Bignum.kBigitCapacity;
		return b->bigits_buffer_;
	}

	static unsafe void BignumZero(double_conversion.Bignum* b)
	{
		uint* d = Bigits(b);
		for (int i = 0; i < b->used_digits_; i++) d[i] = 0;
		b->used_digits_ = 0;
		b->exponent_ = 0;
	}

	/// <summary>
	/// Drops leading zero bigits; an empty number gets exponent 0.
	/// </summary>
	static unsafe void BignumClampUsed(double_conversion.Bignum* b)
	{
		uint* d = Bigits(b);
		while (b->used_digits_ > 0 && 0 == d[b->used_digits_ - 1]) b->used_digits_--;
		if (0 == b->used_digits_) b->exponent_ = 0;
	}

	/// <summary>
	/// AssignUInt64.
	/// </summary>
	internal static unsafe void BignumAssignUInt64(double_conversion.Bignum* b, ulong value)
	{
		BignumZero(b);
		uint* d = Bigits(b);
		for (; 0 != value; value >>= double_conversion.Bignum.kBigitSize)
			d[b->used_digits_++] = (uint)(value & double_conversion.Bignum.kBigitMask);
	}

	/// <summary>
	/// AssignUInt16.
	/// </summary>
	internal static unsafe void BignumAssignUInt16(double_conversion.Bignum* b, ushort value)
	{
		BignumAssignUInt64(b, value);
	}

	/// <summary>
	/// AssignBignum: dst becomes a copy of src.
	/// </summary>
	internal static unsafe void BignumAssignBignum(double_conversion.Bignum* dst, double_conversion.Bignum* src)
	{
		BignumZero(dst);
		uint* d = Bigits(dst), s = Bigits(src);
		for (int i = 0; i < src->used_digits_; i++) d[i] = s[i];
		dst->used_digits_ = src->used_digits_;
		dst->exponent_ = src->exponent_;
	}

	/// <summary>
	/// ShiftLeft: whole bigits go into the exponent, the rest shifts the bigits.
	/// </summary>
	internal static unsafe void BignumShiftLeft(double_conversion.Bignum* b, int shift)
	{
		if (0 == b->used_digits_) return;
		b->exponent_ += shift / double_conversion.Bignum.kBigitSize;
		int bits = shift % double_conversion.Bignum.kBigitSize;
		uint* d = Bigits(b);
		uint carry = 0;
		for (int i = 0; i < b->used_digits_; i++)
		{
			uint next = d[i] >> (double_conversion.Bignum.kBigitSize - bits);
			d[i] = ((d[i] << bits) + carry) & double_conversion.Bignum.kBigitMask;
			carry = next;
		}
		if (0 != carry) d[b->used_digits_++] = carry;
	}

	/// <summary>
	/// MultiplyByUInt64 (the factor fits any 64-bit value).
	/// </summary>
	internal static unsafe void BignumMultiplyByUInt64(double_conversion.Bignum* b, ulong factor)
	{
		if (0 == factor)
		{
			BignumZero(b);
			return;
		}
		uint* d = Bigits(b);
		ulong lowFactor = factor & 0xFFFFFFFFuL, highFactor = factor >> 32;
		// The carry (below factor) is kept as carryHigh * 2^32 + carryLow.
		ulong carryLow = 0, carryHigh = 0;
		for (int i = 0; i < b->used_digits_; i++)
		{
			ulong low = d[i] * lowFactor;
			ulong high = d[i] * highFactor;
			// value = low + high * 2^32 + carry
			ulong sumLow = (low & 0xFFFFFFFFuL) + carryLow;
			ulong sumHigh = (low >> 32) + high + carryHigh + (sumLow >> 32);
			sumLow &= 0xFFFFFFFFuL;
			d[i] = (uint)(sumLow & double_conversion.Bignum.kBigitMask);
			// The new carry is the value shifted right by 28 bits.
			ulong shifted = (sumLow >> double_conversion.Bignum.kBigitSize) | (sumHigh << (32 - double_conversion.Bignum.kBigitSize));
			carryLow = shifted & 0xFFFFFFFFuL;
			carryHigh = sumHigh >> double_conversion.Bignum.kBigitSize;
		}
		ulong rest = carryLow + (carryHigh << 32);
		while (0 != rest)
		{
			d[b->used_digits_++] = (uint)(rest & double_conversion.Bignum.kBigitMask);
			rest >>= double_conversion.Bignum.kBigitSize;
		}
	}

	/// <summary>
	/// MultiplyByUInt32 (Times10 calls it with 10).
	/// </summary>
	internal static unsafe void BignumMultiplyByUInt32(double_conversion.Bignum* b, uint factor)
	{
		BignumMultiplyByUInt64(b, factor);
	}

	/// <summary>
	/// AssignPowerUInt16: base^exponent.
	/// </summary>
	internal static unsafe void BignumAssignPowerUInt16(double_conversion.Bignum* b, ushort @base, int exponent)
	{
		BignumAssignUInt64(b, 1);
		for (int i = 0; i < exponent; i++) BignumMultiplyByUInt64(b, @base);
	}

	/// <summary>
	/// The bigit at position index counted from bigit 0 of value 1 (exponent included).
	/// </summary>
	static unsafe uint BigitAt(double_conversion.Bignum* b, int index)
	{
		int i = index - b->exponent_;
		return (i < 0 || i >= b->used_digits_) ? 0 : Bigits(b)[i];
	}

	static unsafe int BigitLength(double_conversion.Bignum* b)
	{
		return b->used_digits_ + b->exponent_;
	}

	/// <summary>
	/// Compare: -1, 0 or 1.
	/// </summary>
	internal static unsafe int BignumCompare(double_conversion.Bignum* a, double_conversion.Bignum* b)
	{
		int la = BigitLength(a), lb = BigitLength(b);
		if (la != lb) return la < lb ? -1 : 1;
		for (int i = la - 1; i >= Math.Min(a->exponent_, b->exponent_); i--)
		{
			uint x = BigitAt(a, i), y = BigitAt(b, i);
			if (x != y) return x < y ? -1 : 1;
		}
		return 0;
	}

	/// <summary>
	/// PlusCompare: compares a + b with c.
	/// </summary>
	internal static unsafe int BignumPlusCompare(double_conversion.Bignum* a, double_conversion.Bignum* b, double_conversion.Bignum* c)
	{
		int low = Math.Min(Math.Min(a->exponent_, b->exponent_), c->exponent_);
		int high = Math.Max(Math.Max(BigitLength(a), BigitLength(b)), BigitLength(c)) + 1;
		// Compare digit by digit from the top: keep the sum's digits (with carries) in an array.
		uint[] sum = new uint[high - low + 1];
		uint carry = 0;
		for (int i = low; i < high; i++)
		{
			uint s = BigitAt(a, i) + BigitAt(b, i) + carry;
			sum[i - low] = s & double_conversion.Bignum.kBigitMask;
			carry = s >> double_conversion.Bignum.kBigitSize;
		}
		sum[high - low] = carry;
		for (int i = high; i >= low; i--)
		{
			uint x = sum[i - low], y = BigitAt(c, i);
			if (x != y) return x < y ? -1 : 1;
		}
		return 0;
	}
}
