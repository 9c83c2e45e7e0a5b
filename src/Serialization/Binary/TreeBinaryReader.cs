/*
 * Rebuilds a tree from a depth-first binary stream in which each vertex record holds a 16-bit flag
 * word, a fixed header, optional fields announced by the flags, its bound values, then its child
 * count and children. ReadTree starts the recursion at the root. ReadVertex builds each vertex
 * from a descriptor and binds its values through a temporary navigator on one context that the
 * whole tree shares. Nothing in the stream marks field boundaries, so fields must appear in
 * exactly the order read here.
 */
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using System.IO;

namespace Intel.DAL.Common.DataTree.Serialization.Binary
{
    internal class TreeBinaryReader : BinaryReader
    {
        public TreeBinaryReader(Stream input)
            : base(input)
        { 
        }

        /// <summary>
        /// Created only when the first vertex with a value is read, and never reset, so a reader
        /// that reads a second tree keeps binding into the same context.
        /// </summary>
        private TreeNavContext _context;

        private readonly ITreeFactory _factory = TreeFactory.Default;

        public TreeNav ReadTree()
        {
            // The context is attached after the whole tree is read; it stays null when no vertex
            // carried a value.
            return new TreeNav(ReadVertex()) { CurrentContext = _context };
        }

        private TreeVertex ReadVertex()
        {
            var flags = (EVertexFlags)ReadInt16();

            var desc = new TreeVertexDescriptor();

            // Offset, name, size and tags are present for every vertex, whatever the flags.
            desc.Offset = ReadInt64();
            desc.Name = ReadString();
            desc.Size = ReadInt64();
            desc.Tags = ReadTags();

            if ((flags & EVertexFlags.HasElement) == EVertexFlags.HasElement)
            {
                desc.Element = ReadString();
            }

            if ((flags & EVertexFlags.HasCustomId) == EVertexFlags.HasCustomId)
            {
                desc.CustomId = ReadInt32();
            }

            if ((flags & EVertexFlags.HasIndices) == EVertexFlags.HasIndices)
            {
                desc.Indices = ReadIndexList();
            }

            if ((flags & EVertexFlags.HasMap) == EVertexFlags.HasMap)
            {
                desc.Map = ReadIndexList();
            }

            if ((flags & EVertexFlags.HasSubscripts) == EVertexFlags.HasSubscripts)
            {
                desc.Subscripts = ReadIndexList();
            }

            if ((flags & EVertexFlags.HasValEnums) == EVertexFlags.HasValEnums)
            {
                desc.ValEnums = ReadValEnums();
            }

            // This flag carries no payload; its presence alone sets the gate.
            if ((flags & EVertexFlags.IsShortcutGate) == EVertexFlags.IsShortcutGate)
            {
                desc.IsShortcutGate = true;
            }

            // The vertex must exist before values are bound to it and children are added to it.
            var retVal = _factory.CreateVertex(desc);

            if ((flags & EVertexFlags.HasValue) == EVertexFlags.HasValue)
            {
                _context = _context ?? new TreeNavContext();

                var navigator = new TreeNav(retVal) { CurrentContext = _context };
                // Without subscripts exactly one value record follows. With subscripts, the
                // navigator's walk over the subscripts, not the stream, decides how many presence
                // booleans are read.
                if (desc.Subscripts == null)
                {
                    navigator.Bind(ReadBitData(), 0);
                }
                else
                {
                    // each subscript's value, after whether it has one
                    do
                    {
                        if (ReadBoolean())
                        {
                            navigator.Bind(ReadBitData(), 0);
                        }
                    }
                    while (navigator.MoveToNextSubscript());
                }
            }

            if ((flags & EVertexFlags.HasChildren) == EVertexFlags.HasChildren)
            {
                // Each child is read recursively, so a child's whole subtree comes before its next
                // sibling; a count of zero reads nothing more.
                var childCount = ReadInt32();

                for (var i = 0; i < childCount; ++i)
                {
                    retVal.AddChild(ReadVertex());
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// An Int32 range count comes first, then a min and a max Int32 for each range, appended in
        /// stream order; a count of 1 followed by 0 and 3 gives AppendRange(0, 3).
        /// </summary>
        private IndexList ReadIndexList()
        {
            var count = ReadInt32();
            var retVal = new IndexListStandard();

            for (var i = 0; i < count; ++i)
            {
                var min = ReadInt32();
                var max = ReadInt32();

                retVal.AppendRange(min, max);
            }

            return retVal;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so a duplicate tag name in the stream aborts
        /// the read.
        /// </summary>
        private Dictionary<string, string> ReadTags()
        {
            var count = ReadInt32();
            var retVal = new Dictionary<string, string>();

            for (var i = 0; i < count; ++i)
            {
                var key = ReadString();
                var value = ReadString();

                retVal.Add(key, value);
            }

            return retVal;
        }

        /// <summary>
        /// A header of xml id, flags switch and entry count comes first, then each entry's value,
        /// enum string and description; an entry value equal to an earlier one makes Add throw.
        /// </summary>
        private ValEnums ReadValEnums()
        {
            var xmlId = ReadString();
            var isFlags = ReadBoolean();
            var count = ReadInt32();

            var valEnums = new Dictionary<BitData, ValEnumEntry>();

            for (int i = 0; i < count; ++i)
            {
                var bitData = ReadBitData();
                var enumValue = ReadString();
                var description = ReadString();

                valEnums.Add(bitData, new ValEnumEntry { EnumString = enumValue, Description = description });
            }

            return new ValEnums(valEnums, xmlId, isFlags);
        }

        /// <summary>
        /// The bit size is rounded up to whole bytes: 12 bits read 2 bytes, 16 bits read 2, and 0
        /// bits still read 1 byte.
        /// </summary>
        private BitData ReadBitData()
        {
            var size = ReadInt32();
            var numBytes = size % 8 == 0 ? size / 8 : (size / 8) + 1;
            var data = ReadBytes(numBytes > 0 ? numBytes : 1);

            return new BitData(size, data);
        }
    }
}
