/*
 * Writes a tree as a Value Change Dump: a header, one scope for each vertex with children, a reg
 * variable for each leaf that has a value, and then every value at time zero. Write clones the
 * navigator so the caller's stays put, and writes only a "No Data" comment when the tree has no
 * context. Value lines are buffered during the walk because they must follow $enddefinitions.
 */
using System;
using System.IO;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;


namespace Intel.DAL.Common.DataTree.Serialization.Vcd
{
    internal class TreeVcdWriter
    {
        /// <summary>
        /// Write flushes this writer but never closes it, so the stream stays open.
        /// </summary>
        private readonly StreamWriter _writer;

        public TreeVcdWriter(Stream stream)
        {
            _writer = new StreamWriter(stream);
        }

        public void Write(TreeNav inputTreeNav)
        {
            TreeNav treeNav = inputTreeNav.CloneNav();
            
            WriteHeader(_writer);

            if (treeNav.CurrentContext == null)
            {
                _writer.WriteLine("$comment No Data $end");
            }
            else
            {
                WriteVcdVars(_writer, treeNav);
            }

            _writer.Flush();
        }

        private static void WriteVcdVars(StreamWriter writer, TreeNav treeNav)
        {
            StringBuilder builder = new StringBuilder();
            int depth = 0;
            int end = 0;
            int id = 0;

            do
            {
                // end holds the previous vertex's depth: going from depth 3 back to depth 1 closes
                // two scopes.
                while(end > depth)
                {
                    writer.WriteLine("$upscope $end");
                    end--;
                }

                if (treeNav.HasChildren)
                {
                    writer.WriteLine("$scope module {0} $end", treeNav.Id);
                }
                else
                {
                    // A leaf whose read gives null gets no variable and uses no id.
                    var data = (BitData)treeNav.Read();
                    
                    if (data != null)
                    {
                        // The "0y" marker in the binary text becomes "b", the VCD prefix for a
                        // vector value, followed by the same id as the $var line.
                        builder.AppendLine(string.Format("{0} {1}", data.ToBinary().Replace("0y", "b"), id));
                        writer.WriteLine("$var reg {0} {1} {2} $end", treeNav.Size, id, treeNav.Id);
                        id++;
                    }
                }

                end = depth;
            }
            while (treeNav.MoveToNextDepthFirst(ref depth, false, false));

            while (end-- != depth)
            {
                writer.WriteLine("$upscope $end");
            }

            writer.WriteLine("$enddefinitions $end");

            if (builder.Length > 0)
            {
                writer.WriteLine("#0");
                writer.Write(builder.ToString());
            }
        }

        private static void WriteHeader(StreamWriter writer)
        {
            DateTime timeNow = DateTime.Now;
            
            writer.WriteLine("$date {0} $end", timeNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("$version DAL DataTree VCD v1.1 $end");
            writer.WriteLine("$timescale 1 s $end");
        }
    }
}
