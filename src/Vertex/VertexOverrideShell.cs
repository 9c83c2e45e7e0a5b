/*
 * Wraps another vertex and layers local values over its name, size, custom id, tags and offset,
 * while every other query falls through to VertexShell and the wrapped vertex. Size and custom id
 * use a flag set that records which fields have been overridden, so an unset field still reports
 * the wrapped value. Tags use a case-insensitive sorted table in which a null value hides a tag
 * the wrapped vertex has, and tag listings merge that table with the wrapped vertex's tags, local
 * entries first. All setters refuse changes once the shell is petrified, and cloning copies the
 * overrides onto a shell over a clone of the wrapped vertex.
 */
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Vertex
{
    /// <summary>
    /// A wrapper that allows overriding of some properties
    /// </summary>
    internal class VertexOverrideShell : VertexShell
    {
        /// <summary>
        /// Bits record which of _size and _customId hold live overrides; without a bit, the
        /// matching getter asks the base vertex.
        /// </summary>
        private EOverrideFlags _overrideFlags;
        /// <summary>
        /// Always holds the reported name; it is set at construction and never falls back to the
        /// wrapped vertex.
        /// </summary>
        private string _name;
        private long _size;
        private int _customId;
        /// <summary>
        /// Null until tags are first set. A key mapped to a null value masks that tag on the
        /// wrapped vertex; a key with a real value replaces it.
        /// </summary>
        private SortedList<string, string> _tags;

        public VertexOverrideShell(string name, TreeVertex vertex)
            : base(vertex)
        {
            _name = name;
        }

        #region Properties

        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (IsPetrified)
                {
                    throw new DataTreePetrifiedException("Name");
                }
                _name = value;
            }
        }

        public override IndexList Map
        {
            // Only maps equal to a plain contiguous ascending run are accepted, and they are
            // reduced to a starting offset; for example a map 8, 9, 10 sets Offset to 8. A null
            // map changes nothing.
            set 
            { 
                // This allows one to specify that the binding node should point at something other than offset 0
                if (Vertex.Parent != null && Vertex.Parent.IsPetrified)
                {
                    throw new DataTreePetrifiedException("Map");
                }
                if (value != null)
                {
                    if (value.IsContiguous && value.IsAscending)
                    {
                        Offset = value.First;
                    }
                    else
                    {
                        throw new DataTreeException("Vertex was not created with non-trivial map support");
                    }
                }
            }
        }

        public override long Size 
        { 
            get
            {
                // A size of 0 set explicitly still wins over the base value, because the flag, not
                // the value, decides.
                if ((_overrideFlags & EOverrideFlags.Size) == EOverrideFlags.Size)
                {
                    return _size;
                }
                return base.Size;
            }
            set
            {
                if (IsPetrified)
                {
                    throw new DataTreePetrifiedException("Size");
                }
                // Setting the flag is permanent: nothing here clears it, so once set the base size
                // is no longer reported.
                _overrideFlags |= EOverrideFlags.Size;
                _size = value;
            }
        }

        public override int CustomId
        {
            get
            {
                if ((_overrideFlags & EOverrideFlags.CustomId) == EOverrideFlags.CustomId)
                {
                    return _customId;
                }
                return base.CustomId;
            }
            set
            {
                if (IsPetrified)
                {
                    throw new DataTreePetrifiedException("CustomId");
                }
                // As with Size, a set custom id overrides the base value for good, including an
                // explicit 0.
                _overrideFlags |= EOverrideFlags.CustomId;
                _customId = value;
            }
        }

        public override bool HasTag(string tag)
        {
            string val;

            // A local entry decides the answer on its own: a null value reports the tag as absent
            // even if the wrapped vertex has it.
            if (_tags != null && _tags.TryGetValue(tag, out val))
            {
                return val != null;
            }

            return Vertex.HasTag(tag);
        }

        public override string GetTagValue(string tag)
        {
            string val;

            if (_tags != null && _tags.TryGetValue(tag, out val))
            {
                // A masked tag fails the same way a missing tag would, rather than returning null.
                if (val == null)
                {
                    throw new DataTreeException("Vertex does not contain tag '" + tag + "'");
                }
            }
            else
            {
                val = Vertex.GetTagValue(tag);
            }
            return val;
        }

        public override bool TryGetTagValue(string tag, out string value)
        {
            // TryGetValue has already written to value, so a masked tag returns false with value
            // null.
            if (_tags != null && _tags.TryGetValue(tag, out value))
            {
                return value != null;
            }

            return Vertex.TryGetTagValue(tag, out value);
        }

        /// <summary>
        /// Local keys come first in the table's sorted order, skipping masked ones, followed by the
        /// wrapped vertex's keys not already in the table. For example, with wrapped keys A and B
        /// and local entries a = null and b = "x", the result is just "b", because the
        /// case-insensitive table also covers A and B.
        /// </summary>
        public override string[] GetTagKeys()
        {
            var keys = Vertex.GetTagKeys();
            if (_tags == null)
            {
                return keys;
            }

            var result = new List<string>(_tags.Count + keys.Length);

            foreach (var pair in _tags)
            {
                if (pair.Value != null)
                {
                    result.Add(pair.Key);
                }
            }

            // Remove duplicates
            foreach(var key in keys)
            {
                // The check is against every local key, masked ones included, so a masked wrapped
                // tag is dropped and a replaced one is not listed twice.
                if (!_tags.ContainsKey(key))
                {
                    result.Add(key);
                }
            }

            return result.ToArray();
        }

        public override IEnumerable<KeyValuePair<string, string>> GetTagsAsKeyValuePairs()
        {
            var pairs = Vertex.GetTagsAsKeyValuePairs();
            if (_tags == null)
            {
                return pairs;
            }

            // Built with the same ordering and masking rule as GetTagKeys, so keys and pairs come
            // out in matching order.
            var result = new List<KeyValuePair<string, string>>();

            foreach (var pair in _tags)
            {
                if (pair.Value != null)
                {
                    result.Add(pair);
                }
            }

            // Remove duplicates
            foreach (var pair in pairs)
            {
                if (!_tags.ContainsKey(pair.Key))
                {
                    result.Add(pair);
                }
            }

            return result;
        }

        /// <summary>
        /// Produces alternating key and value entries, for example key1, value1, key2, value2,
        /// using the same ordering and masking as GetTagKeys.
        /// </summary>
        public override string[] GetTagsAsFlatArray()
        {
            if (_tags == null)
            {
                return Vertex.GetTagsAsFlatArray();
            }

            var result = new List<string>();

            foreach (var pair in _tags)
            {
                if (pair.Value != null)
                {
                    result.Add(pair.Key);
                    result.Add(pair.Value);
                }
            }

            // Remove duplicates
            foreach (var pair in Vertex.GetTagsAsKeyValuePairs())
            {
                if (!_tags.ContainsKey(pair.Key))
                {
                    result.Add(pair.Key);
                    result.Add(pair.Value);
                }
            }

            return result.ToArray();
        }

        #endregion

        #region Modification Stuff

        public override void InitTags(IDictionary<string, string> tags)
        {
            if (IsPetrified)
            {
                throw new DataTreePetrifiedException("Tags");
            }
            // Replaces the whole override table with a case-insensitive copy, dropping earlier
            // overrides; null values in the input mask the matching wrapped tags.
            _tags = new SortedList<string, string>(tags, System.StringComparer.OrdinalIgnoreCase);
        }

        public override void SetTag(string tag, string value)
        {
            if (IsPetrified)
            {
                throw new DataTreePetrifiedException("Tags");
            }
            if (_tags == null)
            {
                _tags = new SortedList<string, string>(System.StringComparer.OrdinalIgnoreCase);
            }
            // Clearing a tag the wrapped vertex lacks just removes the local entry. If the wrapped
            // vertex has the tag, a null is stored instead so that it stays hidden.
            if (value == null && !Vertex.HasTag(tag))
            {
                _tags.Remove(tag);
            }
            else
            {
                _tags[tag] = value;
            }
        }

        /// <summary>
        /// Items are read in pairs, tag then value. An odd count throws only after the earlier
        /// pairs have been applied, so those changes remain.
        /// </summary>
        public override void SetTags(IEnumerable<string> tagsFlatEnumerable)
        {
            var enumerator = tagsFlatEnumerable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                //Enumerators are positioned before the first element until the first MoveNext() call.
                var tag = enumerator.Current;
                if (!enumerator.MoveNext())
                {
                    throw new DataTreeException("Expected event number of strings");
                }
                var value = enumerator.Current;
                SetTag(tag, value);
            }
        }

        public override void SetTags(IEnumerable<KeyValuePair<string, string>> tags)
        {
            foreach (var pair in tags)
            {
                SetTag(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Keys and values are paired by position. Extra values beyond the last key are ignored,
        /// and running out of values throws after the earlier pairs have been applied.
        /// </summary>
        public override void SetTags(IEnumerable<string> tags, IEnumerable<string> values)
        {
            var keysEnumerator = tags.GetEnumerator();
            var valsEnumerator = values.GetEnumerator();

            while (keysEnumerator.MoveNext())
            {
                //Enumerators are positioned before the first element until the first MoveNext() call.
                var tag = keysEnumerator.Current;
                if (!valsEnumerator.MoveNext())
                {
                    throw new DataTreeException("Expected same number of keys as values");
                }
                var value = valsEnumerator.Current;
                SetTag(tag, value);
            }
        }
        #endregion

        public override bool IsBorrowed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A null name keeps the current name. Offset, overrides and override flags are copied, but
        /// the petrified flag, parent and position are not, so the clone starts editable and
        /// unattached.
        /// </summary>
        public override TreeVertex CloneVertex(string name, bool subtree)
        {
            var cloneBase = Vertex.CloneVertex(name, subtree);
            var result = new VertexOverrideShell(name ?? _name, cloneBase);
            result._offset = _offset;
            
            result._customId = _customId;
            result._size = _size;
            result._overrideFlags = _overrideFlags;

            if (_tags != null)
            {
                // The tag table is copied so that later edits to either shell do not reach the
                // other.
                result._tags = new SortedList<string, string>(_tags, System.StringComparer.OrdinalIgnoreCase);
            }
            return result;
        }
    }
}
