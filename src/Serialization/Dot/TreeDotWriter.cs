/*
 * Writes a tree as a Graphviz undirected graph: a header with the tree's name, rank direction and
 * straight edges, then a node line for each vertex and an edge line to its parent, in depth-first
 * order. TraverseAndWrite recurses on one cloned navigator, moving into the children and back to
 * the parent afterwards. A counter passed by reference keeps every node id distinct. LR visits
 * children first to last, and any other direction visits them last to first. Sized vertices are
 * drawn blue and bold, and an edge between two sized vertices is labeled with the child's map or
 * offset range.
 */
using System.Text;
using System.IO;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Common.DataTree.Tnl;


namespace Intel.DAL.Common.DataTree.Serialization.Dot
{
    internal class TreeDotWriter
    {
        /// <summary>
        /// The whole graph is buffered through a StringWriter over a StringBuilder and returned as
        /// one string.
        /// </summary>
        public string WriteToDotString(TreeNav nav, EDotRankDir rankDir)
        {            
           var result = new StringBuilder();

           using (var writer = new StringWriter(result))
           {
               WriteToDot(nav, writer, rankDir);

               writer.Flush();

               writer.Close();

               return result.ToString();
           }
        }

        public void WriteToDot(TreeNav nav, TextWriter writer, EDotRankDir rankDir)
        {
            int node = 0;

            nav = nav.CloneNav();

            writer.WriteLine("graph \"" + nav.Name + "\" {");
            writer.WriteLine("    rankdir=" + rankDir.ToString());
            writer.WriteLine("    splines=false");

            TraverseAndWrite(nav, writer, ref node, rankDir, string.Empty, false);

            writer.WriteLine("}");
        }

        static void TraverseAndWrite(
            TreeNav nav,
            TextWriter writer, 
            ref int count, 
            EDotRankDir rankdir, 
            string parentName,
            bool parentHasSize)
        {
            // quoted, and the count after a separator, so each vertex has its own valid id
            var name = "\"" + nav.Name + "_" + count + "\"";
            var label = nav.Name;
            var attr = "";
            var edgeAttr = "";

            if (nav.Subscripts != null)
            {
                label = nav.Name + "[" + nav.Subscripts + "]";
                attr += " shape=box";
            }

            if (nav.Size > 0)
            {
                // Indices join the label only when the size exceeds 1.
                if (nav.Size > 1)
                {
                    label = label + "(" + nav.Indices + ")";
                }

                attr += " color=blue style=\"bold\"";

                if (parentHasSize)
                {
                    // fixups in case indices are being used
                    if (nav.Offset < 0)
                    {
                        // A negative offset gets a dotted edge with no label.
                        edgeAttr = " color=blue style=\"dotted,bold\"";
                    }
                    else
                    {
                        // A non-empty map wins; otherwise size 8 at offset 16 gives "23:16", and
                        // size 1 at offset 5 gives "5".
                        var val = nav.Map != null && nav.Map.Count != 0 ? nav.Map.ToString() : nav.Size > 1 ? (nav.Size + nav.Offset - 1) + ":" + nav.Offset : nav.Offset.ToString();
                        edgeAttr = " color=blue style=bold label=\"" + val + "\" fontcolor=blue";
                    }
                }
            }

            writer.WriteLine("    " + name + " [label=\"" + label + "\" " + attr + " ]");

            // Only the root is called with an empty parent name, so it alone gets no edge.
            if (parentName != string.Empty)
            {
                writer.WriteLine("    " + parentName + " -- " + name + " [ "+ edgeAttr + " ]");
            }

            // The counter is incremented before the children are visited, so numbering follows
            // visiting order.
            count++;

            bool currentHasSize = nav.Size > 0;

            if (rankdir == EDotRankDir.LR)
            {
                if (nav.MoveToFirstChild())
                {
                    do
                    {
                        TraverseAndWrite(nav, writer, ref count, rankdir, name, currentHasSize);
                    }
                    while (nav.MoveToNextSiblingVertex());

                    // Returning to this vertex lets the caller's sibling loop continue from where
                    // it left off.
                    nav.MoveToParent();
                }
            }
            else
            {
                if (nav.MoveToChildVertex(nav.ChildCount - 1))
                {
                    do
                    {
                        TraverseAndWrite(nav, writer, ref count, rankdir, name, currentHasSize);
                    } while (nav.MoveToPrevSiblingVertex());

                    nav.MoveToParent();
                }
            }
        }
    }
}
