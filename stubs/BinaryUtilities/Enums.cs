// Replacement of an outside library (BinaryUtilities) that the DataTree library uses; written from its callers.

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>Bitwise operation applied by DataStore.BitwiseOp.</summary>
    public enum EBitwiseOperation
    {
        And,
        Or,
        Xor
    }

    /// <summary>Where an index list parser puts each parsed item.</summary>
    public enum EIndexListFactorySide
    {
        /// <summary>Each item goes to position 0 (Verilog-like, rightmost item lowest).</summary>
        Prepend,
        /// <summary>Items are placed left to right.</summary>
        Append
    }

    /// <summary>An inclusive run of indices, step +1 when First &lt;= Last and -1 otherwise.</summary>
    public struct IndexRange
    {
        public IndexRange(int first, int last)
        {
            First = first;
            Last = last;
        }

        /// <summary>The index at the lower list position.</summary>
        public int First { get; }

        /// <summary>The index at the higher list position.</summary>
        public int Last { get; }
    }
}
