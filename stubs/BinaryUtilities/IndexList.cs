// Replacement of an outside library (BinaryUtilities) that the DataTree library uses; written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>
    /// An ordered list of bit indices. Its text is Verilog-like: comma-separated items "N" or "N:M", the rightmost
    /// item at position 0, and in "N:M" the index M at the lower position ("7:0" is [0..7]).
    /// </summary>
    public abstract class IndexList : IEnumerable<int>
    {
        protected readonly List<int> Items = new List<int>();

        public int Count => Items.Count;

        public int this[int position] => Items[position];

        /// <summary>The index at position 0, or -1 if empty.</summary>
        public int First => IsEmpty ? -1 : Items[0];

        public bool IsEmpty => Items.Count == 0;

        public bool StartsWithZero => First == 0;

        /// <summary>Every step is +1, or every step is -1.</summary>
        public bool IsContiguous
        {
            get
            {
                if (Items.Count < 2)
                {
                    return true;
                }
                int step = Items[1] - Items[0];
                return Math.Abs(step) == 1 && Enumerable.Range(1, Items.Count - 1).All(i => Items[i] - Items[i - 1] == step);
            }
        }

        /// <summary>Strictly increasing.</summary>
        public bool IsAscending => Enumerable.Range(1, Math.Max(0, Items.Count - 1)).All(i => Items[i] > Items[i - 1]);

        public int RangeCount => AsRangeEnumerable().Count();

        /// <summary>The list as maximal runs of +1 or -1 steps, in position order.</summary>
        public IEnumerable<IndexRange> AsRangeEnumerable()
        {
            int start = 0;
            while (start < Items.Count)
            {
                int end = start;
                if (end + 1 < Items.Count && Math.Abs(Items[end + 1] - Items[end]) == 1)
                {
                    int step = Items[end + 1] - Items[end];
                    while (end + 1 < Items.Count && Items[end + 1] - Items[end] == step)
                    {
                        end++;
                    }
                }
                yield return new IndexRange(Items[start], Items[end]);
                start = end + 1;
            }
        }

        public IndexList Copy()
        {
            return Copy(0);
        }

        /// <summary>A new list with offset added to every index.</summary>
        public IndexList Copy(long offset)
        {
            IndexListStandard copy = new IndexListStandard(this);
            copy.AdjustOffset(offset);
            return copy;
        }

        /// <summary>Adds offset to every index, in place.</summary>
        public void AdjustOffset(long offset)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i] = checked((int)(Items[i] + offset));
            }
        }

        /// <summary>result[k] = this[positions[k]].</summary>
        public IndexList Slice(IndexList positions)
        {
            IndexListStandard result = new IndexListStandard();
            foreach (int position in positions)
            {
                result.Add(Items[position]);
            }
            return result;
        }

        /// <summary>The indices at positions firstPos..lastPos, inclusive.</summary>
        public IndexList Slice(long firstPos, long lastPos)
        {
            IndexListStandard positions = new IndexListStandard();
            positions.AppendRange((int)firstPos, (int)lastPos);
            return Slice(positions);
        }

        /// <summary>The indices of this list that occur in other, in this list's order.</summary>
        public IndexList GetIntersectionWith(IndexList other)
        {
            IndexListStandard result = new IndexListStandard();
            foreach (int index in Items.Where(other.ContainsIndex))
            {
                result.Add(index);
            }
            return result;
        }

        /// <summary>True if every index of other is in this list; a null list is a subset.</summary>
        public bool IsSubset(IndexList other)
        {
            return other == null || other.All(ContainsIndex);
        }

        public int FindIndexPosition(int index)
        {
            return Items.IndexOf(index);
        }

        public bool ContainsIndex(int index)
        {
            return Items.Contains(index);
        }

        /// <summary>The index at the position, or -1 out of range.</summary>
        public int GetNthIndex(int position)
        {
            return position >= 0 && position < Items.Count ? Items[position] : -1;
        }

        /// <summary>The index after the given one, or -1.</summary>
        public int GetNextIndex(int index)
        {
            int position = FindIndexPosition(index);
            return position < 0 ? -1 : GetNthIndex(position + 1);
        }

        public int GetMinIndex()
        {
            return IsEmpty ? -1 : Items.Min();
        }

        public int GetMaxIndex()
        {
            return IsEmpty ? -1 : Items.Max();
        }

        public void AppendIndex(int index)
        {
            Items.Add(index);
        }

        /// <summary>Appends first..last inclusive, in steps of +1 or -1.</summary>
        public void AppendRange(int first, int last)
        {
            int step = first <= last ? 1 : -1;
            for (int i = first; i != last + step; i += step)
            {
                Items.Add(i);
            }
        }

        public IEnumerator<int> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The runs, highest position first: [0..7] is "7:0".</summary>
        public override string ToString()
        {
            return string.Join(",", AsRangeEnumerable().Reverse()
                .Select(r => r.First == r.Last ? r.First.ToString(CultureInfo.InvariantCulture) : r.Last + ":" + r.First));
        }

        public override bool Equals(object obj)
        {
            return obj is IndexList other && Items.SequenceEqual(other.Items);
        }

        public override int GetHashCode()
        {
            return Items.Aggregate(17, (hash, index) => hash * 31 + index);
        }
    }

    /// <summary>A general, mutable index list.</summary>
    public class IndexListStandard : IndexList
    {
        public IndexListStandard() { }

        public IndexListStandard(IndexList other)
        {
            Items.AddRange(other);
        }

        public IndexListStandard(IndexRange range)
        {
            AppendRange(range.First, range.Last);
        }

        /// <summary>Parses the text form, such as "15:8,3:0"; throws FormatException on bad text.</summary>
        public IndexListStandard(string text)
        {
            string s = text.Replace(" ", "").Replace("\t", "");
            if (s.Length == 0)
            {
                return;
            }
            foreach (string item in s.Split(',').Reverse())
            {
                string[] bounds = item.Split(':');
                if (bounds.Length > 2)
                {
                    throw new FormatException("Bad index list item '" + item + "' in '" + text + "'");
                }
                AppendRange(ParseIndex(bounds[bounds.Length - 1], text), ParseIndex(bounds[0], text));
            }
        }

        private static int ParseIndex(string s, string text)
        {
            bool hex = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            if (!int.TryParse(hex ? s.Substring(2) : s, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out int index))
            {
                throw new FormatException("Bad index '" + s + "' in index list '" + text + "'");
            }
            return index;
        }

        public void Add(int index)
        {
            Items.Add(index);
        }

        /// <summary>Removes every index that occurs in the argument.</summary>
        public void Remove(IndexList indices)
        {
            Items.RemoveAll(indices.ContainsIndex);
        }

        /// <summary>Inserts from..to at positions 0..|to-from|, ahead of the existing indices.</summary>
        public void InsertRangeAtZero(int from, int to)
        {
            IndexListStandard range = new IndexListStandard(new IndexRange(from, to));
            Items.InsertRange(0, range);
        }
    }

    /// <summary>[index].</summary>
    public class IndexListSingle : IndexListStandard
    {
        public IndexListSingle(int index) : base(new IndexRange(index, index)) { }
    }

    /// <summary>[0..size-1].</summary>
    public class IndexListSizeBased : IndexListStandard
    {
        public IndexListSizeBased(int size)
        {
            Items.AddRange(Enumerable.Range(0, size));
        }
    }

    /// <summary>[offset..offset+size-1].</summary>
    public class IndexListOffsetSize : IndexListStandard
    {
        public IndexListOffsetSize(int offset, int size)
        {
            Items.AddRange(Enumerable.Range(offset, size));
        }
    }

    /// <summary>[offset..offset+size-1], given as longs.</summary>
    public class IndexListOffsetSize63 : IndexListOffsetSize
    {
        public IndexListOffsetSize63(long offset, long size) : base(checked((int)offset), checked((int)size)) { }
    }

    public static class IndexListFactory
    {
        /// <summary>Parses index list text such as "3", "0:3" or "1,5".</summary>
        public static IndexList CreateIndexList(string text)
        {
            return new IndexListStandard(text);
        }
    }
}
