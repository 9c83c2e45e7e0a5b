/*
 * Serializes a subtree depth-first into a binary stream on top of BinaryWriter. Write(TreeNav,
 * bool) clones the cursor and collects the current vertex's value, one per subscript for an array.
 * It builds an EVertexFlags header and writes the header, offset, name, size and tags, then each
 * optional part in a fixed order, then the child count and each child recursively. The private
 * overloads encode index lists as ranges, tag lists, value enumerations and DataStore bits. A
 * reader must consume fields in exactly this order and use the flags to know which optional parts
 * are present.
 */
namespace Intel.DAL.Common.DataTree.Serialization.Binary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Intel.DAL.Common.BinaryUtilities;

    /// <summary>
    /// Writes a tree in binary format.
    /// </summary>
    internal class TreeBinaryWriter : BinaryWriter
    {
        public TreeBinaryWriter(Stream output)
            : base(output)
        {
        }

        public void Write(TreeNav nav)
        {
            this.Write(nav, true);
        }

        /// <summary>
        /// With includeValues false this vertex writes no HasValue section, and every child call
        /// inherits false, so the whole subtree writes none.
        /// </summary>
        public void Write(TreeNav nav, bool includeValues)
        {
            // Create a new cursor so it does not screw up the original
            nav = nav.CloneNav();

            // Identify the vertex flags
            var flags = EVertexFlags.None;
            // an array has a value for each subscript
            var values = new List<DataStore>();
            // Values are gathered only when the cursor has a current context; otherwise values
            // stays empty, Any returns false, and no value is written.
            if (nav.CurrentContext != null)
            {
                var subscriptNav = nav.CloneNav();
                // For an array the do-while reads every subscript starting at the first; for a
                // scalar, or when moving to the first subscript fails, exactly one Read is taken
                // at the current position.
                bool isArray = subscriptNav.Subscripts != null && subscriptNav.MoveToFirstSubscript();
                do
                {
                    values.Add(subscriptNav.Read());
                }
                while (isArray && subscriptNav.MoveToNextSubscript());
            }
            // Any non-null value, even one subscript out of many, makes this vertex write values
            // and stops its children from writing theirs.
            bool mayHaveBinding = includeValues && values.Any(value => value != null);

            if (nav.Element != null)
            {
                flags |= EVertexFlags.HasElement;
            }

            if (nav.CustomId != 0)
            {
                flags |= EVertexFlags.HasCustomId;
            }

            // Indices come from BindingVertex.GetIndices() both here and when the payload is
            // written below.
            if (nav.BindingVertex.GetIndices() != null)
            {
                flags |= EVertexFlags.HasIndices;
            }

            // A trivial map is skipped even when it is non-null, so only a non-trivial map is
            // stored.
            if (nav.HasTrivialMap == false && nav.Map != null)
            {
                flags |= EVertexFlags.HasMap;
            }

            if (nav.Subscripts != null)
            {
                flags |= EVertexFlags.HasSubscripts;
            }

            if (mayHaveBinding)
            {
                flags |= EVertexFlags.HasValue;
            }

            if (nav.ValEnums != null)
            {
                flags |= EVertexFlags.HasValEnums;
            }

            if (nav.HasChildren)
            {
                flags |= EVertexFlags.HasChildren;
            }

            if (nav.IsShortcutGate)
            {
                flags |= EVertexFlags.IsShortcutGate;
            }

            // Write the mandatory parts of the node.
            this.Write((short)flags);
            // Mandatory fields follow the flags header in this order: offset, name, size, tag
            // list; an empty tag list is still written, as a zero count.
            this.Write(nav.Offset);
            this.Write(nav.Name);
            this.Write(nav.Size);
            this.Write(nav.GetTagsAsKeyValuePairs().ToList());

            // Write the optional parts of the node.
            if ((flags & EVertexFlags.HasElement) == EVertexFlags.HasElement)
            {
                this.Write(nav.Element);
            }

            if ((flags & EVertexFlags.HasCustomId) == EVertexFlags.HasCustomId)
            {
                this.Write(nav.CustomId);
            }

            if ((flags & EVertexFlags.HasIndices) == EVertexFlags.HasIndices)
            {
                this.Write(nav.BindingVertex.GetIndices());
            }

            if ((flags & EVertexFlags.HasMap) == EVertexFlags.HasMap)
            {
                this.Write(nav.Map);
            }

            if ((flags & EVertexFlags.HasSubscripts) == EVertexFlags.HasSubscripts)
            {
                this.Write(nav.Subscripts);
            }

            if ((flags & EVertexFlags.HasValEnums) == EVertexFlags.HasValEnums)
            {
                this.Write(nav.ValEnums);
            }

            if ((flags & EVertexFlags.HasValue) == EVertexFlags.HasValue)
            {
                // Without subscripts, values holds one entry, and HasValue means it is non-null,
                // so it is written with no presence flag.
                if (nav.Subscripts == null)
                {
                    this.Write(values[0]);
                }
                else
                {
                    // each subscript's value, after whether it has one
                    foreach (var value in values)
                    {
                        // Example: three subscripts holding A, null and C write true, A, false,
                        // true, C.
                        this.Write(value != null);
                        if (value != null)
                        {
                            this.Write(value);
                        }
                    }
                }
            }

            if ((flags & EVertexFlags.HasChildren) == EVertexFlags.HasChildren)
            {
                // The child count comes first so a reader knows how many child records to recurse
                // into; this cloned cursor then moves down and across the siblings.
                this.Write(nav.ChildCount);
                nav.MoveToFirstChild();

                // Example: if this vertex wrote a value, includeChildValues is false and no
                // descendant writes values; if it had none, the children inherit includeValues.
                bool includeChildValues = mayHaveBinding == false && includeValues;
                do
                {
                    // Each recursive call clones nav first, so this cursor stays on the child and
                    // MoveToNextSiblingVertex continues from it.
                    this.Write(nav, includeChildValues);
                }
                while (nav.MoveToNextSiblingVertex());
            }
        }

        /// <summary>
        /// An index list is encoded as a range count followed by first/last pairs; for example,
        /// ranges 0..3 and 7..7 become 2, 0, 3, 7, 7.
        /// </summary>
        private void Write(IndexList indices)
        {
            this.Write(indices.RangeCount);
            foreach (var range in indices.AsRangeEnumerable())
            {
                this.Write(range.First);
                this.Write(range.Last);
            }
        }

        /// <summary>
        /// Tags are written as a count followed by alternating key and value strings.
        /// </summary>
        private void Write(IList<KeyValuePair<string, string>> tags)
        {
            this.Write(tags.Count);
            foreach (var tag in tags)
            {
                this.Write(tag.Key);
                this.Write(tag.Value);
            }
        }

        /// <summary>
        /// Null descriptions are written as empty strings; a key that cannot be translated throws
        /// DataTreeException.
        /// </summary>
        private void Write(ValEnums valEnums)
        {
            this.Write(valEnums.Description ?? string.Empty);
            this.Write(valEnums.IsFlags);
            var valueKeys = valEnums.GetValueKeys();
            this.Write(valueKeys.Length);
            foreach (var key in valueKeys)
            {
                string value, description;
                if (valEnums.TryTranslateValue(key as BitData, out value, out description) == false)
                {
                    throw new DataTreeException("Invalid val enums");
                }

                // Each entry is written as key, then value, then description.
                this.Write(key);
                this.Write(value);
                this.Write(description ?? string.Empty);
            }
        }

        private void Write(DataStore data)
        {
            this.Write(data.BitSize);
            // The byte length is the bit size rounded up: BitSize 12 gives 1 + 1 = 2 bytes, and
            // BitSize 16 gives 2.
            int byteArraySize = data.BitSize % 8 == 0 ? data.BitSize / 8 : (data.BitSize / 8) + 1;
            // A zero bit size still reads one byte, and the raw bytes carry no length prefix, so a
            // reader derives the count from BitSize.
            byte[] bytes = data.ReadByteArray(0, byteArraySize > 0 ? byteArraySize : 1);
            this.Write(bytes);
        }
    }
}
