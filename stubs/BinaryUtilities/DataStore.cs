// Replacement of an outside library (BinaryUtilities) that the DataTree library uses; written from its callers.
// Members the library calls are abstract and BitData implements them; the others are only overridden by the
// library and throw NotSupportedException here.
using System;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>A resizable store of bits; bit 0 is the least significant.</summary>
    public abstract class DataStore
    {
        public abstract int BitSize { get; set; }
        public abstract long LongBitSize { get; set; }
        public abstract DataStore Clone();
        /// <summary>A zero-filled store of the same type and size.</summary>
        public abstract DataStore CreateSizeClone();
        /// <summary>Gathers the bits at the given indices: result bit k = this bit indices[k].</summary>
        public abstract DataStore Read(IndexList indices);
        public abstract DataStore Read(int bitOffset, int bitSize);
        public abstract DataStore Read(long bitOffset, long bitSize);
        /// <summary>Writes all of data at bitOffset; bits past BitSize are clipped.</summary>
        public abstract void Write(DataStore data, int bitOffset);
        /// <summary>Scatters data: this bit indices[k] = data bit k.</summary>
        public abstract void Write(DataStore data, IndexList indices);
        /// <summary>This bits [bitDstOffset, bitDstOffset + bitSize) = the low bitSize bits of data.</summary>
        public abstract void Write(DataStore data, long bitDstOffset, long bitSize);
        /// <summary>The highest set bit in the window, or -1.</summary>
        public abstract long FindLast(long bitOffset, long bitSize);
        public abstract void BitwiseOp(int o4DstOffset, int o4DstSize, DataStore cbdSrcA, int o4SrcAOffset, int o4SrcASize, DataStore cbdSrcB, int o4SrcBOffset, int o4SrcBSize, EBitwiseOperation eboType);
        /// <summary>byteCount bytes from bitOffset on, little-endian; bits past BitSize read as 0.</summary>
        public abstract byte[] ReadByteArray(int bitOffset, int byteCount);
        /// <summary>The low 32 bits.</summary>
        public abstract UInt32 ToUInt32();
        public abstract string ToHex();

        public virtual object SyncRoot => throw new NotSupportedException();
        public virtual int BitGranularity => throw new NotSupportedException();
        public virtual long MaxBitSize => throw new NotSupportedException();
        public virtual bool IsResizable => throw new NotSupportedException();
        public virtual bool IsReadOnly => throw new NotSupportedException();
        public virtual bool IsSynchronized => throw new NotSupportedException();
        public virtual void GrowSize(long i8Bits) { throw new NotSupportedException(); }
        public virtual void TrimCapacity() { throw new NotSupportedException(); }
        public virtual string __repr__() { throw new NotSupportedException(); }
        public virtual void Write(DataStore data, long bitOffset) { throw new NotSupportedException(); }
        public virtual void Write(DataStore data, int bitDstOffset, int bitSize) { throw new NotSupportedException(); }
        public virtual void Copy(int bitOffsetDst, DataStore data, int bitOffsetSrc, int bitSize) { throw new NotSupportedException(); }
        public virtual void Copy(long bitOffsetDst, DataStore data, long bitOffsetSrc, long bitSize) { throw new NotSupportedException(); }
        public virtual void Copy(int bitOffsetDst, DataStore dataSrc, IndexList indicesSrc) { throw new NotSupportedException(); }
        public virtual void Copy(long bitOffsetDst, DataStore dataSrc, IndexList indicesSrc) { throw new NotSupportedException(); }
        public virtual void Copy(IndexList indicesDst, DataStore dataSrc, int bitOffsetSrc) { throw new NotSupportedException(); }
        public virtual void Copy(IndexList indicesDst, DataStore dataSrc, long bitOffsetSrc) { throw new NotSupportedException(); }
        public virtual DataStore Copy(IndexList bitOffsetDst) { throw new NotSupportedException(); }
        public virtual UInt32 ReadUInt32(int bitOffset) { throw new NotSupportedException(); }
        public virtual UInt64 ReadUInt64(int bitOffset) { throw new NotSupportedException(); }
        public virtual UInt32 ReadUInt32(int bitOffset, int bitSize) { throw new NotSupportedException(); }
        public virtual UInt64 ReadUInt64(int bitOffset, int bitSize) { throw new NotSupportedException(); }
        public virtual UInt32 ReadUInt32(long bitOffset) { throw new NotSupportedException(); }
        public virtual UInt64 ReadUInt64(long bitOffset) { throw new NotSupportedException(); }
        public virtual UInt32 ReadUInt32(long bitOffset, long bitSize) { throw new NotSupportedException(); }
        public virtual UInt64 ReadUInt64(long bitOffset, long bitSize) { throw new NotSupportedException(); }
        public virtual void WriteUInt32(UInt32 data, int bitOffset) { throw new NotSupportedException(); }
        public virtual void WriteUInt64(UInt64 data, int bitOffset) { throw new NotSupportedException(); }
        public virtual void WriteUInt32(UInt32 data, long bitOffset) { throw new NotSupportedException(); }
        public virtual void WriteUInt64(UInt64 data, long bitOffset) { throw new NotSupportedException(); }
        public virtual void WriteUInt32(UInt32 data, long bitOffset, int bitSize) { throw new NotSupportedException(); }
        public virtual int FindLast(int bitOffset, int bitSize) { throw new NotSupportedException(); }
        public virtual int Compare(int bitOffset, int bitSize, DataStore data, int dataBitOffset, int dataBitSize) { throw new NotSupportedException(); }
        public virtual long Compare(long bitOffset, long bitSize, DataStore data, long dataBitOffset, long dataBitSize) { throw new NotSupportedException(); }
        public virtual void BitwiseOp(long o4DstOffset, long o4DstSize, DataStore cbdSrcA, long o4SrcAOffset, long o4SrcASize, DataStore cbdSrcB, long o4SrcBOffset, long o4SrcBSize, EBitwiseOperation eboType) { throw new NotSupportedException(); }
        public virtual bool MaskedMatch(int bitOffset, int bitSize, DataStore value, DataStore mask) { throw new NotSupportedException(); }
        public virtual bool MaskedMatch(IndexList indices, DataStore value, DataStore mask) { throw new NotSupportedException(); }
        public virtual void WriteByteArray(byte[] data, int bitOffset) { throw new NotSupportedException(); }
        public virtual void Insert(DataStore data, int bitOffset) { throw new NotSupportedException(); }
        public virtual void Insert(DataStore data, long bitOffset) { throw new NotSupportedException(); }
        public virtual void Delete(int bitOffset, int bitSize) { throw new NotSupportedException(); }
        public virtual void Delete(long bitOffset, long bitSize) { throw new NotSupportedException(); }
        public virtual UInt64 ToUInt64() { throw new NotSupportedException(); }
    }
}
