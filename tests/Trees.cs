/*
 * Supplies the fixed trees and bound navigators the facts start from: an XML chip description, a
 * 16-bit root with a nibble-split byte and a 2-bit array, and an array of one-field blocks. It
 * also supplies a helper that turns read data into a uint.
 */
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;

namespace DataTree.Tests
{
    /// <summary>Small trees shared by the tests.</summary>
    internal static class Trees
    {
        /// <summary>The example tree of the design notes.</summary>
        public const string ChipXml = @"<chip _size=""16"" vendor=""acme"">
  <_description>Demo chip</_description>
  <ctrl _size=""8"" _offset=""0"" _value=""0x5A"" _customid=""0x10"" access=""RW"">
    <enable _size=""1"" _offset=""0""/>
    <mode _size=""2"" _offset=""1"">
      <_valenum value=""0x0"" enum=""IDLE""/>
      <_valenum value=""0x1"" enum=""RUN""/>
      <_valenum value=""0x2"" enum=""SLEEP""/>
    </mode>
    <rsvd _size=""5"" _offset=""3""/>
  </ctrl>
  <regs _name=""regs[0:1]"" _size=""4"" _offset=""8"">
    <_value data=""0x3"" ancestry=""regs[0]""/>
    <_value data=""0xC"" ancestry=""regs[1]""/>
  </regs>
</chip>";

        /// <summary>
        /// root(16): a(8 @0){x(4 @0), my_y(4 @4)}, r[3:0](2 @8, element reg, tag k=v, description arr).
        /// </summary>
        public static TreeVertex Build()
        {
            // Every call builds new vertices, so a fact can change its tree without affecting the
            // others.
            TreeFactory f = TreeFactory.Default;
            TreeVertex root = f.CreateVertex("root", 16, 0);
            TreeVertex a = f.CreateVertex("a", 8, 0);
            a.AddChild(f.CreateVertex("x", 4, 0));
            a.AddChild(f.CreateVertex("my_y", 4, 4));
            root.AddChild(a);
            root.AddChild(f.CreateVertex(new TreeVertexDescriptor
            {
                Name = "r", Size = 2, Offset = 8, Subscripts = new IndexListStandard("3:0"), Element = "reg",
                Tags = new Dictionary<string, string> { { "k", "v" } }, Description = "arr"
            }));
            return root;
        }

        /// <summary>root(8): r[1:0](2 @0){c(2 @0)}, so a navigator at r[i].c carries the subscript in its ancestry.</summary>
        public static TreeVertex ArrayOfBlocks()
        {
            TreeVertex root = TreeFactory.Default.CreateVertex("root", 8, 0);
            // Subscripts 1:0 give two elements, r[0] at bits 1..0 and r[1] at bits 3..2, each with
            // its own c.
            TreeVertex r = TreeFactory.Default.CreateVertex(new TreeVertexDescriptor { Name = "r", Size = 2, Offset = 0, Subscripts = new IndexListStandard("1:0") });
            r.AddChild(TreeFactory.Default.CreateVertex("c", 2, 0));
            root.AddChild(r);
            return root;
        }

        /// <summary>Build() bound to 0x1234 in a new context.</summary>
        public static TreeNav Bound(uint value = 0x1234)
        {
            // A new context per call keeps bindings and frames from passing between facts, and 16
            // bits cover the root exactly.
            TreeNav nav = new TreeNav(Build(), new TreeNavContext());
            nav.Bind(new BitData(16, value), 0);
            return nav;
        }

        /// <summary>
        /// Reads the store as a uint. The facts pass it data of at most 32 bits and use ToUInt64
        /// for wider values.
        /// </summary>
        public static uint Value(DataStore data)
        {
            return data.ToUInt32();
        }
    }
}
