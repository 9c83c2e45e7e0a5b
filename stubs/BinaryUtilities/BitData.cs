// Replacement of an outside library (BinaryUtilities) that the DataTree library uses; written from its callers.
using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>
    /// An unsigned value of a given width in bits; bit 0 is the least significant. Operators return new instances.
    /// </summary>
    [Serializable]
    public class BitData : DataStore
    {
        private BigInteger _value;
        private long _size;

        public BitData() { }

        public BitData(int bitSize) : this((long)bitSize, BigInteger.Zero) { }

        public BitData(int bitSize, uint value) : this((long)bitSize, new BigInteger(value)) { }

        public BitData(int bitSize, int value) : this((long)bitSize, new BigInteger(value)) { }

        /// <summary>A value given as a boxed integer, BitData or text.</summary>
        public BitData(long bitSize, object value)
            : this(bitSize, value is BitData bd ? bd._value
                : value is string s ? new BitData(s)._value
                : new BigInteger(Convert.ToInt64(value, CultureInfo.InvariantCulture))) { }

        /// <summary>Bytes in the ReadByteArray layout: byte j bit b is bit 8j+b; extra bits are ignored.</summary>
        public BitData(int bitSize, byte[] bytes) : this((long)bitSize, new BigInteger(bytes, isUnsigned: true)) { }

        public BitData(BitData other) : this(other._size, other._value) { }

        /// <summary>Parses "0x" hex, "0y" binary or decimal text, as FromString.</summary>
        public BitData(string text)
        {
            FromString(text);
        }

        private BitData(long bitSize, BigInteger value)
        {
            if (bitSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bitSize));
            }
            _size = bitSize;
            _value = value & Mask(bitSize);
        }

        private static BigInteger Mask(long bitSize)
        {
            return (BigInteger.One << (int)bitSize) - 1;
        }

        public override int BitSize
        {
            get { return (int)_size; }
            set { LongBitSize = value; }
        }

        /// <summary>Resizes in place: growing zero-fills, shrinking drops the high bits.</summary>
        public override long LongBitSize
        {
            get { return _size; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                _size = value;
                _value &= Mask(value);
            }
        }

        /// <summary>Sets value and width from "0x" hex, "0y" binary or decimal text (decimal is at least 32 bits).</summary>
        public BitData FromString(string text)
        {
            string s = (text ?? throw new ArgumentNullException(nameof(text))).Trim().Replace("_", "");
            BigInteger value = BigInteger.Zero;
            long size;
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || s.StartsWith("0y", StringComparison.OrdinalIgnoreCase))
            {
                bool hex = char.ToLowerInvariant(s[1]) == 'x';
                string digits = s.Substring(2);
                if (digits.Length == 0)
                {
                    throw new FormatException("No digits in number '" + text + "'");
                }
                foreach (char c in digits)
                {
                    int d = hex ? HexDigit(c) : c - '0';
                    if (d < 0 || d >= (hex ? 16 : 2))
                    {
                        throw new FormatException("Bad digit '" + c + "' in number '" + text + "'");
                    }
                    value = value * (hex ? 16 : 2) + d;
                }
                size = digits.Length * (hex ? 4L : 1L);
            }
            else
            {
                if (s.Length == 0 || !BigInteger.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                {
                    throw new FormatException("Bad number '" + text + "'");
                }
                size = Math.Max(32L, (long)value.GetBitLength());
            }
            _size = size;
            _value = value;
            return this;
        }

        private static int HexDigit(char c)
        {
            return Uri.IsHexDigit(c) ? Convert.ToInt32(c.ToString(), 16) : -1;
        }

        public override DataStore Clone()
        {
            return new BitData(this);
        }

        public override DataStore CreateSizeClone()
        {
            return new BitData(_size, BigInteger.Zero);
        }

        public override DataStore Read(IndexList indices)
        {
            BigInteger result = BigInteger.Zero;
            for (int k = 0; k < indices.Count; k++)
            {
                if (GetBit(indices[k]))
                {
                    result |= BigInteger.One << k;
                }
            }
            return new BitData(indices.Count, result);
        }

        public override DataStore Read(int bitOffset, int bitSize)
        {
            return Read((long)bitOffset, (long)bitSize);
        }

        public override DataStore Read(long bitOffset, long bitSize)
        {
            return new BitData(bitSize, _value >> (int)bitOffset);
        }

        public override void Write(DataStore data, int bitOffset)
        {
            Write(data, bitOffset, data.LongBitSize);
        }

        public override void Write(DataStore data, long bitDstOffset, long bitSize)
        {
            BigInteger window = Mask(bitSize) << (int)bitDstOffset;
            BigInteger bits = (AsBitData(data)._value << (int)bitDstOffset) & window;
            _value = ((_value & ~window) | bits) & Mask(_size);
        }

        public override void Write(DataStore data, IndexList indices)
        {
            BitData source = AsBitData(data);
            for (int k = 0; k < indices.Count; k++)
            {
                if (source.GetBit(k))
                {
                    SetBitOn(indices[k]);
                }
                else
                {
                    SetBitOff(indices[k]);
                }
            }
        }

        public override long FindLast(long bitOffset, long bitSize)
        {
            BigInteger window = (_value >> (int)bitOffset) & Mask(bitSize);
            return window.IsZero ? -1 : bitOffset + (long)window.GetBitLength() - 1;
        }

        /// <summary>The lowest set bit, or -1.</summary>
        public int FindFirst()
        {
            if (_value.IsZero)
            {
                return -1;
            }
            int i = 0;
            while (!GetBit(i))
            {
                i++;
            }
            return i;
        }

        public override void BitwiseOp(int o4DstOffset, int o4DstSize, DataStore cbdSrcA, int o4SrcAOffset, int o4SrcASize, DataStore cbdSrcB, int o4SrcBOffset, int o4SrcBSize, EBitwiseOperation eboType)
        {
            BigInteger a = (AsBitData(cbdSrcA)._value >> o4SrcAOffset) & Mask(o4SrcASize);
            BigInteger b = (AsBitData(cbdSrcB)._value >> o4SrcBOffset) & Mask(o4SrcBSize);
            BigInteger r = eboType == EBitwiseOperation.And ? a & b : eboType == EBitwiseOperation.Or ? a | b : a ^ b;
            Write(new BitData(o4DstSize, r), (long)o4DstOffset, o4DstSize);
        }

        public override byte[] ReadByteArray(int bitOffset, int byteCount)
        {
            byte[] result = new byte[byteCount];
            byte[] bytes = (_value >> bitOffset).ToByteArray(isUnsigned: true);
            Array.Copy(bytes, result, Math.Min(bytes.Length, byteCount));
            return result;
        }

        public override UInt32 ToUInt32()
        {
            return (uint)(_value & uint.MaxValue);
        }

        public override UInt64 ToUInt64()
        {
            return (ulong)(_value & ulong.MaxValue);
        }

        /// <summary>"0x" and ceil(BitSize/4) upper-case digits, most significant first.</summary>
        public override string ToHex()
        {
            return "0x" + ToDigits(4, "0123456789ABCDEF");
        }

        /// <summary>"0y" and BitSize binary digits, most significant first.</summary>
        public string ToBinary()
        {
            return "0y" + ToDigits(1, "01");
        }

        private string ToDigits(int bitsPerDigit, string alphabet)
        {
            long count = Math.Max(1, (_size + bitsPerDigit - 1) / bitsPerDigit);
            StringBuilder sb = new StringBuilder();
            for (long i = count - 1; i >= 0; i--)
            {
                sb.Append(alphabet[(int)((_value >> (int)(i * bitsPerDigit)) & (alphabet.Length - 1))]);
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return ToHex();
        }

        public void SetBitOn(int index)
        {
            if (index >= _size)
            {
                _size = index + 1;
            }
            _value |= BigInteger.One << index;
        }

        /// <summary>Clears a bit; an index past BitSize is already clear.</summary>
        public void SetBitOff(int index)
        {
            _value &= ~(BigInteger.One << index);
        }

        private bool GetBit(int index)
        {
            return !((_value >> index) & BigInteger.One).IsZero;
        }

        /// <summary>Fills the store with the repeated 32-bit pattern.</summary>
        public void Initialize(uint pattern)
        {
            BigInteger value = BigInteger.Zero;
            for (long i = 0; i < _size; i += 32)
            {
                value |= new BigInteger(pattern) << (int)i;
            }
            _value = value & Mask(_size);
        }

        /// <summary>Shifts the window's bits toward higher bits, in place; vacated bits are 0.</summary>
        public void ShiftLeft(int bitOffset, int bitSize, int count)
        {
            BitData window = (BitData)Read(bitOffset, bitSize);
            Write(new BitData(bitSize, window._value << count), (long)bitOffset, bitSize);
        }

        /// <summary>Shifts the window's bits toward lower bits (logical), in place.</summary>
        public void ShiftRight(int bitOffset, int bitSize, int count)
        {
            BitData window = (BitData)Read(bitOffset, bitSize);
            Write(new BitData(bitSize, window._value >> count), (long)bitOffset, bitSize);
        }

        /// <summary>Compares by unsigned value, ignoring width.</summary>
        public int ValueCompare(BitData other)
        {
            return _value.CompareTo(other._value);
        }

        /// <summary>Value equality, ignoring width.</summary>
        public bool ValueEquals(BitData other)
        {
            return other != null && _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return ValueEquals(obj as BitData);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        private static BitData AsBitData(DataStore data)
        {
            return data as BitData ?? throw new ArgumentException("BitData expected, got " + data?.GetType().Name);
        }

        private static long MaxSize(BitData a, BitData b)
        {
            return Math.Max(a._size, b._size);
        }

        public static BitData operator +(BitData a, BitData b) { return new BitData(MaxSize(a, b), a._value + b._value); }
        public static BitData operator -(BitData a, BitData b) { return new BitData(MaxSize(a, b), a._value - b._value); }
        public static BitData operator *(BitData a, BitData b) { return new BitData(MaxSize(a, b), a._value * b._value); }
        public static BitData operator &(BitData a, BitData b) { return new BitData(MaxSize(a, b), a._value & b._value); }
        public static BitData operator |(BitData a, BitData b) { return new BitData(MaxSize(a, b), a._value | b._value); }
        public static BitData operator ^(BitData a, BitData b) { return new BitData(MaxSize(a, b), a._value ^ b._value); }
        public static BitData operator ~(BitData a) { return new BitData(a._size, ~a._value); }

        public static explicit operator uint(BitData data) { return data.ToUInt32(); }
        public static explicit operator long(BitData data) { return (long)data.ToUInt64(); }
    }
}
