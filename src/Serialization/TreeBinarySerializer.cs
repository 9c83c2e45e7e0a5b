using System.IO;
using Intel.DAL.Common.DataTree.Serialization.Binary;

namespace Intel.DAL.Common.DataTree.Serialization
{
    /// <summary>
    /// Class for serializing trees, with their values, to a binary format and deserializing them from it
    /// </summary>
    public class TreeBinarySerializer : TreeSerializer
    {
        /// <summary>
        /// The shared binary serializer
        /// </summary>
        public static readonly TreeBinarySerializer Default = new TreeBinarySerializer();

        public override void Serialize(TreeNav nav, Stream output)
        {
            var writer = new TreeBinaryWriter(output);
            writer.Write(nav);
            writer.Flush();
        }

        public override TreeNav Deserialize(Stream input)
        {
            return new TreeBinaryReader(input).ReadTree();
        }
    }
}
