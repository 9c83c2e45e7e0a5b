using System.IO;

namespace Intel.DAL.Common.DataTree.Serialization
{
    /// <summary>
    /// A tree serializer abstract base class.
    /// </summary>
    public abstract class TreeSerializer
    {
        /// <summary>
        /// Serialize from a tree nav to an output stream.
        /// </summary>
        /// <param name="nav">Nav to serialized. This is traversed until the end is reached.</param>
        /// <param name="output">Output stream to write serialized data to.</param>
        public abstract void Serialize(TreeNav nav, Stream output);

        /// <summary>
        /// Serialize from a tree nav to a file.
        /// </summary>
        /// <param name="nav">Nav to serialized. This is traversed until the end is reached.</param>
        /// <param name="filePath">File path to serialize to.</param>
        public void Serialize(TreeNav nav, string filePath)
        {
            using (var file = File.Create(filePath))
            {
                Serialize(nav, file);
            }
        }

        /// <summary>
        /// Deserialize from an input stream to a tree nav
        /// </summary>
        /// <param name="input">Input stream containing serialized data</param>
        public abstract TreeNav Deserialize(Stream input);

        /// <summary>
        /// Deserialize from a file to a tree nav
        /// </summary>
        /// <param name="filePath">File path containing serialized data</param>
        public TreeNav Deserialize(string filePath)
        {
            using (var file = File.OpenRead(filePath))
            {
                return Deserialize(file);
            }
        }
    }
}
