using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using System.IO;

namespace Intel.DAL.Common.DataTree.Serialization.Binary
{
    internal class TreeBinaryReader : BinaryReader
    {
        private const short Element = 1;
        private const short Indices = 2;
        private const short Map = 4;
        private const short Subscript = 8;
        private const short Children = 16;
        private const short CustomId = 32;
        private const short Data = 64;
        private const short ValEnums = 128;
        private const short ShortcutGate = 256;

        public TreeBinaryReader(Stream input)
            : base(input)
        { 
        }

        private TreeNavContext _context;

        private readonly ITreeFactory _factory = TreeFactory.Default;

        public TreeNav ReadTree()
        {
            return new TreeNav(ReadVertex()) { CurrentContext = _context };
        }

        private TreeVertex ReadVertex()
        {
            short exitBits = ReadInt16();

            var desc = new TreeVertexDescriptor();

            desc.Offset = ReadInt64();
            desc.Name = ReadString();
            desc.Size = ReadInt64();
            desc.Tags = ReadTags();

            if ((exitBits & Element) == Element)
            {
                desc.Element = ReadString();
            }

            if ((exitBits & CustomId) == CustomId)
            {
                desc.CustomId = ReadInt32();
            }

            if ((exitBits & Indices) == Indices)
            {
                desc.Indices = ReadIndexList();
            }

            if ((exitBits & Map) == Map)
            {
                desc.Map = ReadIndexList();
            }

            if ((exitBits & Subscript) == Subscript)
            {
                desc.Subscripts = ReadIndexList();
            }

            if ((exitBits & ValEnums) == ValEnums)
            {
                desc.ValEnums = ReadValEnums();
            }

            if ((exitBits & ShortcutGate) == ShortcutGate)
            {
                desc.IsShortcutGate = true;
            }

            var retVal = _factory.CreateVertex(desc);

            if ((exitBits & Data) == Data)
            {
                _context = _context ?? new TreeNavContext();

                var navigator = new TreeNav(retVal) { CurrentContext = _context };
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

            if ((exitBits & Children) == Children)
            {
                var childCount = ReadInt32();

                for (var i = 0; i < childCount; ++i)
                {
                    retVal.AddChild(ReadVertex());
                }
            }

            return retVal;
        }
        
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

        private DataTree.ValEnums ReadValEnums()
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

            return new DataTree.ValEnums(valEnums, xmlId, isFlags);
        }

        private BitData ReadBitData()
        {
            var size = ReadInt32();
            var numBytes = size % 8 == 0 ? size / 8 : (size / 8) + 1;
            var data = ReadBytes(numBytes > 0 ? numBytes : 1);

            return new BitData(size, data);
        }
    }
}
