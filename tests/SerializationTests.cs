/*
 * Checks each serialized form of a tree: XML from text, files, streams, readers and writers, the
 * legacy XML dialect and binary each have to load back to a tree whose ShowAll dump matches the
 * source tree, while the dot and VCD writers are checked against exact lines. Several tests start
 * from the example tree in Trees.ChipXml through the shared factory F. Lut builds a partly bound
 * array by hand, so round trips can be checked for keeping unbound elements unbound.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Common.DataTree.Serialization;
using Xunit;

namespace DataTree.Tests
{
    /// <summary>J16-J20: XML, binary, Graphviz dot and VCD.</summary>
    public class SerializationTests
    {
        private static readonly TreeFactory F = TreeFactory.Default;

        /// <summary>
        /// Dumps the whole tree in the All format; the equality checks below treat two trees as the
        /// same when these dumps match, so the comparisons are only as strict as Show.
        /// </summary>
        private static string ShowAll(TreeNav nav)
        {
            return nav.Show(EShowFormat.All, -1, false);
        }

        [Fact]
        public void J17_LoadTheExampleTree()
        {
            // These reads fix what the example tree must hold, so the later loader comparisons are
            // not comparing two trees that are wrong in the same way.
            TreeNav nav = F.CreateTreeFromXml(Trees.ChipXml);
            Assert.Equal(1u, Trees.Value(nav.Read("ctrl.mode")));
            Assert.Equal("RUN", nav.ReadValEnum("ctrl.mode"));
            Assert.Equal(0xCu, Trees.Value(nav.Read("regs[1]")));
            Assert.Equal(0x3u, Trees.Value(nav.Read("regs[0]")));
            Assert.Equal(0x10, nav.FindFirst("ctrl").CustomId);
            Assert.Equal("RW", nav.FindFirst("ctrl").GetTagValue("access"));
            Assert.Equal("Demo chip", nav.Description);

            // The file copy gets an XML declaration and a comment ahead of the root element, so
            // both the path and stream overloads are checked for reading past them.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<!-- indented -->\n" + Trees.ChipXml);
            Assert.Equal(ShowAll(nav), ShowAll(F.CreateTreeFromXmlFile(path)));
            using (Stream stream = File.OpenRead(path))
                Assert.Equal(ShowAll(nav), ShowAll(F.CreateTreeFromXml(stream)));
            // A third entry point, an XmlReader built with IgnoreWhitespace, must give the same
            // tree as the string overload.
            using (XmlReader reader = XmlReader.Create(new StringReader(Trees.ChipXml), new XmlReaderSettings { IgnoreWhitespace = true }))
                Assert.Equal(ShowAll(nav), ShowAll(F.CreateTreeFromXml(reader)));
            // The file is deleted only after the using block has closed the stream opened on it.
            File.Delete(path);
        }

        [Fact]
        public void J16_SaveAndLoadAgainGivesTheSameTree()
        {
            TreeNav nav = F.CreateTreeFromXml(Trees.ChipXml);
            // The saved XML names a bound array element by its subscripted path, as the ancestry
            // attribute for regs[0] shows, and reloading it must reproduce the tree.
            string xml = nav.ToXmlString();
            Assert.Contains("ancestry=\"regs[0]\"", xml);
            Assert.Equal(ShowAll(nav), ShowAll(F.CreateTreeFromXml(xml)));

            // The Legacy serializer writes another dialect, where array subscripts appear as an
            // _instances range such as 0:1; its own deserializer must read that back to the same
            // tree.
            string legacy = TreeXmlSerializer.Legacy.SerializeToXmlString(nav);
            Assert.Contains("_instances=\"0:1\"", legacy);
            Assert.Equal(ShowAll(nav), ShowAll(TreeXmlSerializer.Legacy.DeserializeFromXmlString(legacy)));

            // Writing moves the MemoryStream's position to the end of the data, so it is set back
            // to 0 before Deserialize reads; otherwise the reader would start at the end.
            MemoryStream stream = new MemoryStream();
            nav.ToXml(stream);
            stream.Position = 0;
            Assert.Equal(ShowAll(nav), ShowAll(TreeXmlSerializer.Default.Deserialize(stream)));

            StringBuilder sb = new StringBuilder();
            // The using block disposes the XmlWriter before sb is read, which flushes its buffered
            // output into the StringBuilder.
            using (XmlWriter writer = XmlWriter.Create(sb))
                nav.ToXml(writer);
            Assert.Equal(ShowAll(nav), ShowAll(F.CreateTreeFromXml(sb.ToString())));
        }

        [Fact]
        public void J17_KeywordsOfTheFormat()
        {
            // One element per format keyword: _valenums defines a table by _xmlid that lo refers
            // to, _map gives hi its bits, _borrow places the b1 vertex again as blk2, _indices
            // gives w its bits, and _name builds r element by element.
            const string xml = @"<top _size='32'>
  <_valenums _xmlid='onoff'><_valenum value='0x0' enum='OFF'/><_valenum value='0x1' enum='ON'/></_valenums>
  <blk _xmlid='b1' _size='8' _offset='0'>
    <lo _size='4' _offset='0' _valenums='onoff'/>
    <hi _size='4' _map='7,5,3,1'/>
  </blk>
  <_borrow _vertex='b1' _name='blk2' _offset='8'/>
  <w _indices='15:8' _offset='16' _value='0xAB'/>
  <r _name='r[0]' _size='2' _offset='24' _value='0x1'/>
  <r _name='r[1]' _size='2' _value='0x2'/>
  <p _size='4'/>
</top>";
            TreeNav nav = F.CreateTreeFromXml(xml);
            // lo refers to the onoff table, so a 4-bit value of 1 translates to ON.
            Assert.Equal("ON", nav.FindFirst("blk.lo").ValEnums.TranslateValue(new BitData(4, 1)));
            Assert.Equal("7,5,3,1", nav.FindFirst("blk.hi").Map.ToString());
            // blk2 comes from the _borrow element, so it reports IsBorrowed and takes the _offset
            // written on that element.
            Assert.True(nav.FindFirst("blk2").IsBorrowed);
            Assert.Equal(8, nav.FindFirst("blk2").Offset);
            Assert.Equal("15:8", nav.FindFirst("w").Indices);
            // r[0] and r[1] fold into one array; children without an offset are packed after the previous one
            Assert.Equal(new[] { 0, 1 }, nav.FindFirst("r").Subscripts.ToArray());
            Assert.Equal(0x2u, Trees.Value(nav.Read("r[1]")));
            // r[0] sits at 24 and each r element is 2 bits wide, so r[1] is packed at 26 and p,
            // with no _offset, at 26 + 2 = 28.
            Assert.Equal(28, nav.FindFirst("p").Offset);
            // Writing the tree out and parsing it again checks that every keyword above is saved
            // in a form the parser reads back to the same tree.
            Assert.Equal(ShowAll(nav), ShowAll(F.CreateTreeFromXml(nav.ToXmlString())));
        }

        [Fact]
        public void J17_SelfClosingKeywordsScopedNamesAndArraysWithOtherIndices()
        {
            // keyword elements with no value and no content leave the nodes after them alone
            TreeNav nav = F.CreateTreeFromXml("<top _size='8'><_description/><a _size='4' _offset='0'><_tag key='k'/></a><_text key='t'/><b _size='4' _offset='4'/></top>");
            Assert.Equal(new[] { "a", "b" }, nav.BindingVertex.Children.Select(c => c.Name));
            // An empty _description yields an empty description, and a _text with key t and no
            // content yields tag t with an empty string value.
            Assert.Equal("", nav.Description);
            Assert.Equal("", nav.GetTagValue("t"));
            Assert.True(nav.FindFirst("a").HasTag("k"));

            // two scopes under one shared prefix: the prefix vertex is placed once and sized once
            nav = F.CreateTreeFromXml("<top><x _name='a.b.c.x' _size='2'/><y _name='a.b.d.y' _size='3'/></top>");
            TreeNav b = nav.FindFirst("a.b");
            Assert.Single(nav.FindFirst("a").BindingVertex.Children);
            // x has 2 bits and y 3, and a holds only the shared b, so a's size is 2 + 3 = 5.
            Assert.Equal(5, nav.FindFirst("a").Size);
            Assert.Equal(0, b.Offset);
            // c, holding x, comes first at offset 0 inside b, so d is packed after x's 2 bits at
            // offset 2.
            Assert.Equal(2, b.FindFirst("d").Offset);

            // elements of one name whose indices differ stay apart
            nav = F.CreateTreeFromXml("<top _size='8'><r _name='r[0]' _indices='5:4'/><r _name='r[1]' _size='2'/></top>");
            // r[1] gives only a size, so its indices come out as 1:0 and do not follow r[0]'s 5:4.
            Assert.Equal("1:0", nav.FindFirst("r[1]").Indices);
        }

        [Fact]
        public void J17_FormatErrorsAreRefused()
        {
            // Each of these is a parser error: an unknown keyword element, a _shortcutgate value
            // of maybe, and a _valenums reference to an id that no _valenums element defines;
            // ThrowsAny below accepts any DataTreeException, so the width mismatch need not be a
            // parser error.
            Assert.Throws<DataTreeXmlParserException>(() => F.CreateTreeFromXml("<a><_bogus value='1'/></a>"));
            Assert.Throws<DataTreeXmlParserException>(() => F.CreateTreeFromXml("<a _shortcutgate='maybe'/>"));
            Assert.Throws<DataTreeXmlParserException>(() => F.CreateTreeFromXml("<a _valenums='nosuch'/>"));
            // a value narrower than its node
            Assert.ThrowsAny<DataTreeException>(() => F.CreateTreeFromXml("<a _size='8' _value='0x1'/>"));
        }

        [Fact]
        public void J18_BinaryGivesBackTheSameTreeAndValues()
        {
            TreeNav nav = F.CreateTreeFromXml(Trees.ChipXml);
            MemoryStream stream = new MemoryStream();
            nav.ToBinaryStream(stream);
            stream.Position = 0;
            TreeNav back = TreeBinarySerializer.Default.Deserialize(stream);
            Assert.Equal(ShowAll(nav), ShowAll(back));
            // Reading regs[1] back checks that the bound data, and not only the structure, comes
            // through the binary form.
            Assert.Equal(0xCu, Trees.Value(back.Read("regs[1]")));
        }

        [Fact]
        public void J19_DotHasANodePerVertexAndAnEdgePerChild()
        {
            TreeNav nav = F.CreateTreeFromXml(Trees.ChipXml);
            string lr = nav.ToDotString(EDotRankDir.LR);
            // Carriage returns are dropped before splitting, so the line checks hold whichever
            // line ending the writer uses.
            string[] lines = lr.Replace("\r", "").Split('\n');
            Assert.Equal("graph \"chip\" {", lines[0]);
            Assert.Equal("    rankdir=LR", lines[1]);
            // chip, ctrl with enable, mode and rsvd, and the regs array as a single vertex give
            // six labelled nodes, and a tree of six vertices has five edges.
            Assert.Equal(6, lines.Count(l => l.Contains("[label=")));
            Assert.Equal(5, lines.Count(l => l.Contains(" -- ")));
            // The edge to regs carries the bits it occupies in chip, 11:8, and the regs label
            // shows the subscripts 0:1 and each element's bits 3:0.
            Assert.Contains("    \"chip_0\" -- \"regs_5\" [  color=blue style=bold label=\"11:8\" fontcolor=blue ]", lines);
            Assert.Contains("    \"regs_5\" [label=\"regs[0:1](3:0)\"  shape=box color=blue style=\"bold\" ]", lines);

            // Node ids depend on the rank direction: regs is regs_5 in the LR dump and regs_1 in
            // TB, so ids from one dump cannot be looked up in the other.
            string tb = nav.ToDotString(EDotRankDir.TB);
            Assert.Contains("rankdir=TB", tb);
            Assert.Contains("\"chip_0\" -- \"regs_1\"", tb);

            MemoryStream stream = new MemoryStream();
            nav.ToDot(stream, EDotRankDir.LR);
            Assert.Equal(lr, Encoding.UTF8.GetString(stream.ToArray()));
        }

        /// <summary>root(12){ lut[2:0](4 @0) } with lut[1] = 0xA and lut[2] = 0x5 bound, lut[0] unbound.</summary>
        private static TreeNav Lut()
        {
            TreeVertex root = F.CreateVertex("root", 12, 0);
            // Subscripts 2:0 parse to elements 0, 1 and 2, each 4 bits at offset 0, and 3 × 4 = 12
            // fills the root.
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "lut", Size = 4, Offset = 0, Subscripts = new IndexListStandard("2:0") }));
            // Binding goes through FindFirst with a subscript, one element at a time, so lut[0]
            // keeps no data and later tests expect Read on it to give null.
            TreeNav nav = new TreeNav(root, new TreeNavContext());
            nav.FindFirst("lut[1]").Bind(new BitData(4, 0xA), 0);
            nav.FindFirst("lut[2]").Bind(new BitData(4, 0x5), 0);
            return nav;
        }

        [Fact]
        public void J17_IndentedValEnumsAncestryAndPartlyBoundArrays()
        {
            // Without IgnoreWhitespace, the newlines and indentation reach the parser as
            // whitespace around the keyword elements and must not disturb the enum table.
            const string indented = "<m _size='8'>\n  <_valenums _xmlid='e'>\n    <_valenum value='0x1' enum='ON'/>\n  </_valenums>\n  <f _size='4' _valenums='e'/>\n</m>";
            using (XmlReader reader = XmlReader.Create(new StringReader(indented)))
                Assert.Equal("ON", F.CreateTreeFromXml(reader).FindFirst("f").ValEnums.TranslateValue(new BitData(4, 1)));

            // One cfg element describes both lanes, and its two _value entries are told apart by
            // ancestry: lane[0].cfg gets 0x1 and lane[1].cfg gets 0x2.
            TreeNav lanes = F.CreateTreeFromXml(@"<d _size='16'><lane _name='lane[0:1]' _size='8' _offset='0'><cfg _size='4' _offset='0'>
  <_value data='0x1' ancestry='lane[0].cfg'/><_value data='0x2' ancestry='lane[1].cfg'/></cfg></lane></d>");
            Assert.Equal(0x1u, Trees.Value(lanes.Read("lane[0].cfg")));
            Assert.Equal(0x2u, Trees.Value(lanes.Read("lane[1].cfg")));

            // Bound elements are written as _value entries carrying data and ancestry; after
            // reloading, lut[2] still holds 0x5 and lut[0] is still unbound.
            string xml = Lut().ToXmlString();
            Assert.Contains("<_value data=\"0xA\" ancestry=\"lut[1]\" />", xml);
            TreeNav back = F.CreateTreeFromXml(xml);
            Assert.Equal(0x5u, Trees.Value(back.Read("lut[2]")));
            Assert.Null(back.Read("lut[0]"));
        }

        [Fact]
        public void J18_BinaryKeepsEachSubscriptAndBareValEnums_DotIdsAreDistinct()
        {
            // The copy of the partly bound Lut tree must keep the value of each bound subscript,
            // and the unbound one must still read null.
            TreeNav remote = F.CreateCopyOfRemoteTree(Lut());
            Assert.Equal(0xAu, Trees.Value(remote.Read("lut[1]")));
            Assert.Equal(0x5u, Trees.Value(remote.Read("lut[2]")));
            Assert.Null(remote.Read("lut[0]"));

            // A ValEnums built directly from a dictionary, with no _xmlid, must come through the
            // copy and still translate 1 to ONE.
            ValEnums plain = new ValEnums(new Dictionary<BitData, ValEnumEntry> { { new BitData(2, 1), new ValEnumEntry { EnumString = "ONE" } } });
            TreeNav e = new TreeNav(F.CreateVertex(new TreeVertexDescriptor { Name = "e", Size = 2, Offset = 0, ValEnums = plain }));
            Assert.Equal("ONE", F.CreateCopyOfRemoteTree(e).ValEnums.TranslateValue(new BitData(2, 1)));

            // The root plus twelve 1-bit children give 13 vertices, among them the similar names
            // r1 and r.
            TreeVertex g = F.CreateVertex("my graph", 12, 0);
            for (int i = 0; i < 11; i++)
                g.AddChild(F.CreateVertex(i == 1 ? "r1" : "c" + i, 1, i));
            g.AddChild(F.CreateVertex("r", 1, 11));
            string dot = new TreeNav(g).ToDotString(EDotRankDir.LR);
            Assert.StartsWith("graph \"my graph\" {", dot);
            // The first token of each label line is its node id, so 13 distinct tokens means no
            // two of the 13 vertices share an id.
            Assert.Equal(13, dot.Split('\n').Where(l => l.Contains("[label=")).Select(l => l.Trim().Split(' ')[0]).Distinct().Count());
            // The root id keeps the space from the graph name, and r, added last, gets number 12.
            Assert.Contains("\"my graph_0\" -- \"r_12\"", dot);
        }

        [Fact]
        public void J20_VcdDumpsTheLeavesValues()
        {
            TreeNav nav = F.CreateTreeFromXml(Trees.ChipXml);
            string path = Path.GetTempFileName();
            nav.ToVcd(path);
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            // The first three lines are skipped. Each leaf then gets a $var with its width and an
            // id counting up from 0, regs[1] is listed before regs[0], and each value at time 0 is
            // written as b, its bits from most significant, and the id: mode is 1 in 2 bits, so it
            // appears as b01 1.
            Assert.Equal(new[]
            {
                "$scope module chip $end", "$scope module ctrl $end",
                "$var reg 1 0 enable $end", "$var reg 2 1 mode $end", "$var reg 5 2 rsvd $end",
                "$upscope $end",
                "$var reg 4 3 regs[1] $end", "$var reg 4 4 regs[0] $end",
                "$upscope $end", "$enddefinitions $end",
                "#0", "b0 0", "b01 1", "b01011 2", "b1100 3", "b0011 4"
            }, lines.Skip(3));

            // ToVcd also writes to a stream, and for the tree from Trees.Build the output must
            // contain a No Data comment.
            MemoryStream noData = new MemoryStream();
            new TreeNav(Trees.Build()).ToVcd(noData);
            Assert.Contains("$comment No Data $end", Encoding.UTF8.GetString(noData.ToArray()));
        }
    }
}
