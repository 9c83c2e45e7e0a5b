using System;
using System.IO;
using Intel.DAL.Common.DataTree.Serialization.Dot;

namespace Intel.DAL.Common.DataTree.Serialization
{
    /// <summary>
    /// Class for writing trees as Graphviz DOT graphs
    /// </summary>
    public class TreeDotSerializer : TreeSerializer
    {
        private readonly EDotRankDir _rankDir;

        /// <summary>
        /// Initializes a DOT serializer
        /// </summary>
        /// <param name="rankDir">Rank direction of the graph</param>
        public TreeDotSerializer(EDotRankDir rankDir)
        {
            _rankDir = rankDir;
        }

        public override void Serialize(TreeNav nav, Stream output)
        {
            using (var writer = new StreamWriter(output, new System.Text.UTF8Encoding(false), 1024, leaveOpen: true))
            {
                new TreeDotWriter().WriteToDot(nav, writer, _rankDir);
            }
        }

        /// <summary>
        /// Serialize from a tree nav to a DOT string.
        /// </summary>
        public string SerializeToDotString(TreeNav nav)
        {
            return new TreeDotWriter().WriteToDotString(nav, _rankDir);
        }

        public override TreeNav Deserialize(Stream input)
        {
            throw new NotSupportedException();
        }
    }
}
