/*
 * Exercises the data tree library through xUnit facts grouped J1 to J6. Each fact builds a small
 * vertex tree, either inline with the shared factory or through the Trees helpers, and wraps it in
 * a TreeNav over a TreeNavContext. It then binds BitData at some level and checks reads, writes,
 * moves, frames, value enumerations and tags against values traced bit by bit. Bindings made
 * through one context are seen by every navigator on that context. A navigator built without a
 * context reports no bound data and cannot bind, and changing CurrentContext changes which
 * bindings a navigator reads through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Xunit;

namespace DataTree.Tests
{
    /// <summary>J1-J6: build and navigate, arrays, bits, contexts and frames, value enumerations, tags.</summary>
    public class TreeJobTests
    {
        /// <summary>
        /// Shared default factory that most facts use to create vertices inline.
        /// </summary>
        private static readonly TreeFactory F = TreeFactory.Default;

        /// <summary>
        /// Builds root(16) with a block child a holding x and y, plus g carrying indices 15:8,
        /// custom id 7 and the shortcut gate flag, then walks it. Path leaves the root out, while
        /// GetPath(-1, true) puts it in and GetPathFrom strips it. Depth counts the root as 0, and
        /// MoveToNextDepthFirst visits children before later siblings, reporting the depth through
        /// its ref argument.
        /// </summary>
        [Fact]
        public void J1_BuildInCodeAndNavigate()
        {
            TreeVertex root = F.CreateVertex("root", 16, 0);
            TreeVertex a = F.CreateVertex("a", "block");
            TreeVertex g = F.CreateVertex(new TreeVertexDescriptor
            {
                Name = "g", Size = 8, Offset = 8, Indices = new IndexListStandard("15:8"), Element = "reg", CustomId = 7,
                IsShortcutGate = true
            });
            root.AddChild(a);
            root.AddChild(g);
            a.AddChild(F.CreateVertex("x"));
            a.AddChild(F.CreateVertex("y", 4, 4));

            TreeNav nav = new TreeNav(root);
            Assert.True(nav.MoveToFirstChild());
            Assert.Equal("a", nav.Id);
            Assert.Equal("block", nav.Element);
            Assert.True(nav.MoveToChild("y"));
            Assert.Equal("a.y", nav.Path);
            Assert.Equal("root.a.y", nav.GetPath(-1, true));
            Assert.Equal("a.y", nav.GetPathFrom("root"));
            Assert.Equal(2, nav.Depth);
            Assert.True(nav.MoveToPrevSibling());
            Assert.Equal("x", nav.Id);
            Assert.True(nav.MoveToParent());
            // From a, the next sibling vertex is g, whose descriptor values then read back through
            // the navigator.
            Assert.True(nav.MoveToNextSiblingVertex());
            Assert.Equal("15:8", nav.Indices);
            Assert.Equal(7, nav.CustomId);
            Assert.True(nav.IsShortcutGate);
            nav.MoveToRoot();
            Assert.Equal("root", nav.Id);

            List<string> order = new List<string>();
            int depth = 0;
            // Starting at the root with depth 0, each successful move adds the vertex reached and
            // its depth. The walk ends after g, the last vertex, so the root itself is never
            // added.
            while (nav.MoveToNextDepthFirst(ref depth))
                order.Add(nav.Id + "@" + depth);
            Assert.Equal(new[] { "a@1", "x@2", "y@2", "g@1" }, order);

            // Child index 1 is g. After it is replaced by h and a is removed, the root holds only
            // h, which has no next sibling.
            Assert.True(root.ReplaceChild(1, F.CreateVertex("h", 8, 8)));
            Assert.True(root.RemoveChild(a));
            TreeNav after = new TreeNav(root);
            Assert.True(after.MoveToFirstChild());
            Assert.Equal("h", after.Id);
            Assert.False(after.MoveToNextSiblingVertex());

            // the aberrant access flags read back alone, whatever other flags are set
            TreeVertex flagged = F.CreateVertex("flagged", 4, 0);
            flagged.Poly = EPoly.Size;
            flagged.AberrantAccess = EAberrantAccess.WithBinding;
            Assert.Equal(EAberrantAccess.WithBinding, flagged.AberrantAccess);
        }

        /// <summary>
        /// Trees.Bound(0xB400) puts 0xB4 in bits 15..8, over r, whose four 2-bit elements start at
        /// offset 8. The subscript list 3:0 is read like a bit range, its last entry at position 0,
        /// so r[i] sits at bit 8 + 2*i.
        /// </summary>
        [Fact]
        public void J2_ArraysPlaceElementIAtOffsetPlusPositionTimesSize()
        {
            TreeNav nav = Trees.Bound(0xB400);
            Assert.True(nav.MoveToChild("r[2]"));
            // The current subscript comes from the bracketed name. Subscripts lists the valid ones
            // in ascending order, although the descriptor wrote them as 3:0.
            Assert.Equal(2, nav.CurrentSubscript);
            Assert.Equal(new[] { 0, 1, 2, 3 }, nav.Subscripts.ToArray());
            // 0xB4 at bit 8 is 10 11 01 00: r[0]=0, r[1]=1, r[2]=3, r[3]=2
            Assert.Equal(3u, Trees.Value(nav.Read()));
            Assert.True(nav.MoveToNextSubscript());
            Assert.Equal("r[3]", nav.Id);
            Assert.Equal(2u, Trees.Value(nav.Read()));
            // r[3] is the last subscript, so a further MoveToNextSubscript returns false.
            Assert.False(nav.MoveToNextSubscript());
            Assert.True(nav.MoveToPrevSubscript());
            Assert.True(nav.TrySetCurrentSubscript(1));
            Assert.Equal(1u, Trees.Value(nav.Read()));
            // Subscript 9 lies outside 3:0, so the set is refused with false rather than an
            // exception.
            Assert.False(nav.TrySetCurrentSubscript(9));

            TreeNav root = Trees.Bound();
            // HasChild accepts element names with a subscript and checks it against the range, so
            // r[4] is not a child.
            Assert.True(root.HasChild("r[3]"));
            Assert.False(root.HasChild("r[4]"));
        }

        /// <summary>
        /// With subscripts 0:1, the last listed entry, 1, takes position 0. Data 0x21 gives
        /// position 0 (bits 3..0) the value 1 and position 1 (bits 7..4) the value 2. So e[1] reads
        /// 1, and e[0] reads 2, which the shift turns into 1.
        /// </summary>
        [Fact]
        public void J2_DescendingSubscriptsReverseThePositions()
        {
            TreeVertex root = F.CreateVertex("root", 8, 0);
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "e", Size = 4, Offset = 0, Subscripts = new IndexListStandard("0:1") }));
            // A context is passed because Bind on a navigator without one throws, as
            // J3_WidthOfWrittenDataAndBoundData checks.
            TreeNav nav = new TreeNav(root, new TreeNavContext());
            nav.Bind(new BitData(8, 0x21), 0);
            // "0:1" puts subscript 1 at position 0
            Assert.Equal(1u, Trees.Value(nav.Read("e[0]")) >> 1);
            Assert.Equal(1u, Trees.Value(nav.Read("e[1]")));
        }

        /// <summary>
        /// Lays out tbl(48): hdr in bits 7..0, four 6-bit r elements in bits 31..8, q[4], q[5] and
        /// q[6] as 4-bit elements from bit 32, and eps at bit 44. In the bound value the nibbles
        /// from bit 32 upward are 7, B, D and 0.
        /// </summary>
        [Fact]
        public void J2_MovesWithSubscriptsLandOnTheRightElement()
        {
            TreeVertex tbl = F.CreateVertex("tbl", 48, 0);
            tbl.AddChild(F.CreateVertex("hdr", 8, 0));
            TreeVertex r = F.CreateVertex(new TreeVertexDescriptor { Name = "r", Size = 6, Offset = 8, Subscripts = new IndexListStandard("3:0") });
            r.AddChild(F.CreateVertex("lo", 3, 0));
            r.AddChild(F.CreateVertex("hi", 3, 3));
            tbl.AddChild(r);
            tbl.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "q", Size = 4, Offset = 32, Subscripts = new IndexListStandard("6:4") }));
            tbl.AddChild(F.CreateVertex("eps", 4, 44));
            TreeNav nav = new TreeNav(tbl, new TreeNavContext());
            nav.Bind(new BitData(48, 0xDB7B33891A5), 0);

            // no subscript given: the first one
            Assert.True(nav.MoveToChild("r"));
            Assert.Equal("r[0]", nav.Id);
            // MoveToPrevSiblingVertex moves by vertex, not by element, so from r[0] it lands on
            // hdr.
            Assert.True(nav.MoveToPrevSiblingVertex());
            // Given a name and a subscript, MoveToNextSibling searches forward from hdr and lands
            // directly on q[5].
            Assert.True(nav.MoveToNextSibling("q", 5));
            Assert.Equal("q[5]", nav.Id);
            // eps is a plain vertex, so there is no eps[2]; the move fails and leaves the
            // navigator where it was.
            Assert.False(nav.MoveToNextSibling("eps", 2));
            Assert.Equal("q[5]", nav.Id);
            Assert.True(nav.MoveToFirstSubscript());
            // back to the end of the previous group
            Assert.True(nav.MoveToPrevSibling());
            // From q[4], the previous sibling is the last element of r, r[3], not the r vertex as
            // a whole.
            Assert.Equal("r[3]", nav.Id);

            // subscript moves from a cached data location: q[4]=0x7 at bit 32, q[5]=0xB, q[6]=0xD
            nav.MoveToRoot();
            // The root read covers all 48 bits, and eps's nibble is zero, so it equals the bound
            // value.
            Assert.Equal(0xDB7B33891A5UL, nav.Read().ToUInt64());
            Assert.True(nav.MoveToChild("q[6]"));
            Assert.Equal(0xDu, Trees.Value(nav.Read()));
            // Changing the subscript after a read must also move the data location: q[5] gives B,
            // the nibble at bits 39..36, not the D of q[6].
            Assert.True(nav.TrySetCurrentSubscript(5));
            Assert.Equal(0xBu, Trees.Value(nav.Read()));
            Assert.True(nav.MoveToNextSubscript());
            Assert.Equal(0xDu, Trees.Value(nav.Read()));
        }

        /// <summary>
        /// Starts from Trees.Bound, whose root holds 0x1234. a is the low byte 0x34 and my_y its
        /// upper nibble 3. Writing F into a.x changes the root data in place, giving 0x123F.
        /// </summary>
        [Fact]
        public void J3_ReadAndWriteBits()
        {
            TreeNav nav = Trees.Bound();
            Assert.Equal(0x1234u, Trees.Value(nav.Read()));
            Assert.Equal(0x34u, Trees.Value(nav.Read("a")));
            Assert.Equal(0x3u, Trees.Value(nav.Read("a.my_y")));

            nav.Write(new BitData(4, 0xF), "a.x");
            Assert.Equal(0x123Fu, Trees.Value(nav.Read()));

            // bits are read and written in request order
            Assert.Equal(0x3u, Trees.Value(nav.Read(new IndexListStandard("0:1"))));
            // The last listed index takes bit 0 of the data. 0x1 puts 1 into bit 14 and 0 into bit
            // 15, so the top nibble goes from 1 to 5.
            nav.Write(new BitData(2, 0x1), new IndexListStandard("15,14"));
            Assert.Equal(0x523Fu, Trees.Value(nav.Read()));
            // Indices are taken relative to the named node: my_y is 3 (0011), so its bits 2 and 1
            // give 01.
            Assert.Equal(0x1u, Trees.Value(nav.Read("a.my_y", new IndexListStandard("2:1"))));

            TreeNav x = nav.FindFirst("a.x");
            // Setting CurrentIndices narrows later reads of x to bits 1..0 of F, which is 3.
            x.CurrentIndices = new IndexListStandard("1:0");
            Assert.Equal(0x3u, Trees.Value(x.Read()));
            Assert.True(x.HasValue);
            // x has a value but reads through the root's binding, so it reports no bound data of
            // its own. The root reports its store at offset 0, already holding the written bits.
            Assert.False(x.TryGetBoundData(out DataStore _, out long _));
            Assert.True(nav.TryGetBoundData(out DataStore bound, out long offset));
            Assert.Equal(0L, offset);
            Assert.Equal(0x523Fu, Trees.Value(bound));
        }

        /// <summary>
        /// With no binding at the root, a is assembled from bindings on its children on read and
        /// spread back to them on write. While only x is bound, a has no value. Once x holds 2 and
        /// my_y holds 9, a reads 0x92, with my_y as the high nibble.
        /// </summary>
        [Fact]
        public void J3_WithoutBindingReadAssemblesAndWriteSpreads()
        {
            TreeNav nav = new TreeNav(Trees.Build(), new TreeNavContext());
            TreeNav a = nav.FindFirst("a");
            nav.FindFirst("a.x").Bind(new BitData(4, 0x2), 0);
            Assert.Null(a.Read());
            nav.FindFirst("a.my_y").Bind(new BitData(4, 0x9), 0);
            Assert.Equal(0x92u, Trees.Value(a.Read()));

            // Writing 0x5C to a splits it by child offset: the low nibble C goes to x's binding
            // and 5 to my_y's.
            a.Write(new BitData(8, 0x5C));
            Assert.Equal(0xCu, Trees.Value(nav.Read("a.x")));
            Assert.Equal(0x5u, Trees.Value(nav.Read("a.my_y")));

            // nothing to assemble from: a read of some bits has no value either
            Assert.Null(new TreeNav(F.CreateVertex("leaf", 4, 0), new TreeNavContext()).Read(new IndexListStandard("1:0")));
        }

        /// <summary>
        /// c has no offset but a map, whose last listed index, 9, takes bit 0 of c. In 0xABCD bits
        /// 15, 13, 11 and 9 are all set, so c reads F. Writing 0010 clears bits 15, 13 and 9 and
        /// keeps 11, turning nibble A into 0 and nibble B into 9.
        /// </summary>
        [Fact]
        public void J3_MapsScatterTheBitsOfANode()
        {
            TreeVertex root = F.CreateVertex("root", 16, 0);
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "c", Size = 4, Map = new IndexListStandard("15,13,11,9") }));
            TreeNav nav = new TreeNav(root, new TreeNavContext());
            nav.Bind(new BitData(16, 0xABCD), 0);
            TreeNav c = nav.FindFirst("c");
            Assert.Equal(0xFu, Trees.Value(c.Read()));
            c.Write(new BitData(4, 0x2));
            Assert.Equal(0x09CDu, Trees.Value(nav.Read()));

            // mapped arrays bound element by element compose the whole node
            TreeVertex pair = F.CreateVertex("pair", 8, 0);
            pair.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "c", Size = 2, Map = new IndexListStandard("4,0"), Subscripts = new IndexListStandard("1:0") }));
            pair.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "d", Size = 2, Map = new IndexListStandard("5,1"), Subscripts = new IndexListStandard("1:0") }));
            nav = new TreeNav(pair, new TreeNavContext());
            // For the result 0x93, c[0]=3 sets bits 4 and 0, d[0]=1 sets bit 1 and d[1]=2 sets bit
            // 7. So each element's map is shifted by its position times the element size of 2:
            // c[1] lands on bits 6 and 2, and d[1] on bits 7 and 3.
            uint[] values = { 0x3, 0x0, 0x1, 0x2 };
            string[] elements = { "c[0]", "c[1]", "d[0]", "d[1]" };
            for (int i = 0; i < 4; i++)
                nav.FindFirst(elements[i]).Bind(new BitData(2, values[i]), 0);
            Assert.Equal(0x93u, Trees.Value(nav.Read()));
        }

        /// <summary>
        /// Checks width rules for writes to the 8-bit node a and for bindings at the 16-bit root.
        /// </summary>
        [Fact]
        public void J3_WidthOfWrittenDataAndBoundData()
        {
            TreeNav nav = Trees.Bound();
            TreeNav a = nav.FindFirst("a");
            // a narrower value fills all of the node
            a.Write(new BitData(4, 0x1));
            Assert.Equal(0x01u, Trees.Value(a.Read()));
            // a wider value is taken while its set bits fit
            a.Write(new BitData(32, 0x7F));
            Assert.Equal(0x7Fu, Trees.Value(a.Read()));
            // 0x100 sets bit 8, which a cannot hold, so this write throws.
            Assert.Throws<DataTreeException>(() => a.Write(new BitData(16, 0x100)));

            TreeNav fresh = new TreeNav(Trees.Build(), new TreeNavContext());
            // Bind checks the data: 8 bits cannot cover the 16-bit root, binding 16 bits at offset
            // 4 is also refused, and a navigator built without a context cannot bind at all.
            Assert.Throws<DataTreeException>(() => fresh.Bind(new BitData(8, 0), 0));
            Assert.Throws<DataTreeException>(() => fresh.Bind(new BitData(16, 0), 4));
            Assert.Throws<DataTreeException>(() => new TreeNav(Trees.Build()).Bind(new BitData(16, 0), 0));
        }

        /// <summary>
        /// w carries indices 15:8, so its bits are addressed by those numbers rather than by 7..0.
        /// In 0xA500, w is 0xA5, and its indices 15..12 hold A. Reads or CurrentIndices outside
        /// 15:8 throw.
        /// </summary>
        [Fact]
        public void J3_TranslatesNonTrivialIndices()
        {
            TreeVertex root = F.CreateVertex("root", 16, 0);
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "w", Size = 8, Offset = 8, Indices = new IndexListStandard("15:8") }));
            TreeNav nav = new TreeNav(root, new TreeNavContext());
            nav.Bind(new BitData(16, 0xA500), 0);
            TreeNav w = nav.FindFirst("w");
            Assert.Equal(0xAu, Trees.Value(w.Read(new IndexListStandard("15:12"))));
            Assert.Throws<DataTreeException>(() => w.Read(new IndexListStandard("3:0")));
            Assert.Throws<DataTreeException>(() => nav.FindFirst("w").CurrentIndices = new IndexListStandard("7:0"));
        }

        /// <summary>dev(40){ cnt(8 @8), rev(8 on map "24:31"){rlo(4 @0), rhi(4 @4)}, hix(8 @32, indices 15:8) }</summary>
        private static TreeVertex Dev()
        {
            TreeVertex dev = F.CreateVertex("dev", 40, 0);
            dev.AddChild(F.CreateVertex("cnt", 8, 8));
            // rev has no offset. Its map lists 24 through 31, so bit 31 becomes rev's bit 0 and
            // the byte is read reversed.
            TreeVertex rev = F.CreateVertex(new TreeVertexDescriptor { Name = "rev", Size = 8, Map = new IndexListStandard("24:31") });
            rev.AddChild(F.CreateVertex("rlo", 4, 0));
            rev.AddChild(F.CreateVertex("rhi", 4, 4));
            dev.AddChild(rev);
            // hix occupies bits 39..32 of dev but addresses them as indices 15..8.
            dev.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "hix", Size = 8, Offset = 32, Indices = new IndexListStandard("15:8") }));
            return dev;
        }

        /// <summary>
        /// Binds 0x3E9DC96A5B to dev, so the bytes from bit 0 up are 5B, 6A, C9, 9D and 3E. cnt is
        /// 6A and rev is 9D read backwards. The navigator is then moved, cloned, rebound below and
        /// switched to another context, and each time it must read what a new navigator in that
        /// state reads.
        /// </summary>
        [Fact]
        public void J3_AMovedReboundOrRecontextedNavigatorReadsWhatAFreshOneDoes()
        {
            TreeVertex dev = Dev();
            TreeNavContext context = new TreeNavContext();
            TreeNav nav = new TreeNav(dev, context);
            nav.Bind(new BitData(40, 0x3E9DC96A5B), 0);

            // rev is bits 24..31 reversed
            TreeNav m = nav.FindFirst("rev");
            // 0x9D is 10011101; reversed it is 10111001, or 0xB9, and rlo is its low nibble 9.
            Assert.Equal(0xB9u, Trees.Value(m.Read()));
            Assert.True(m.MoveToFirstChild());
            Assert.Equal(0x9u, Trees.Value(m.Read()));
            // Zeroing rlo through the moved navigator writes back through the map into dev's data,
            // leaving rev at 0xB0.
            m.Write(new BitData(4, 0));
            Assert.Equal(0xB0u, Trees.Value(nav.Read("rev")));

            m = nav.CloneNav();
            m.Read();
            Assert.True(m.MoveToChild("cnt"));
            // cnt reads through dev's binding, so it has no bound data of its own until the Bind
            // below.
            Assert.False(m.TryGetBoundData(out DataStore _, out long _));
            Assert.Equal(0x6Au, Trees.Value(m.Read()));
            m.Bind(new BitData(8, 0x77), 0);
            Assert.Equal(0x77u, Trees.Value(m.Read()));
            // A navigator without a context sees none of these bindings, even on the same vertex.
            Assert.False(new TreeNav(dev).TryGetBoundData(out DataStore _, out long _));

            // the nearest binding wins
            TreeNav down = new TreeNav(dev, context);
            // down is a separate navigator on the same context. It sees the 0x77 bound through m
            // in preference to dev's 6A.
            down.Read();
            Assert.True(down.MoveToChild("cnt"));
            Assert.Equal(0x77u, Trees.Value(down.Read()));

            TreeNavContext other = new TreeNavContext();
            new TreeNav(dev, other).Bind(new BitData(40, 0x1122334455), 0);
            // Switching m to the other context reads cnt from that context's dev binding. That is
            // byte 1 of 0x1122334455, which is 0x44, not 0x77.
            m.CurrentContext = other;
            Assert.Equal(0x44u, Trees.Value(m.Read()));

            // hix's index 8 is its bit 0, so writing 11 to indices 9:8 turns 0x3E into 0x3F. The
            // root read still spans all 40 bits.
            nav.Write(new BitData(2, 0x3), "hix", new IndexListStandard("9:8"));
            Assert.Equal(0x3Fu, Trees.Value(nav.Read("hix")));
            Assert.Equal(40L, nav.Read().LongBitSize);
        }

        /// <summary>
        /// dev is bound at the root, and cnt and hix also get bindings of their own. After hix
        /// writes 0x55 in frame 1, cnt's binding also has a frame 1, which holds zeros rather than
        /// a copy of its frame 0 value 0x11.
        /// </summary>
        [Fact]
        public void J4_FramesOutliveUnbindAndReadImplicitData()
        {
            TreeNav nav = new TreeNav(Dev(), new TreeNavContext());
            nav.Bind(new BitData(40, 0x3E9DC96A5B), 0);
            TreeNav cnt = nav.FindFirst("cnt");
            TreeNav hix = nav.FindFirst("hix");
            cnt.Bind(new BitData(8, 0x11), 0);
            hix.Bind(new BitData(8, 0x22), 0);
            hix.CurrentFrame = 1;
            hix.Write(new BitData(8, 0x55));

            // data bound in frame 0 only reads as a write in frame 1 would find it
            cnt.CurrentFrame = 1;
            Assert.Equal(0u, Trees.Value(cnt.Read()));

            // the last binding unbound: a new one at its index has no stale frame data
            Assert.True(hix.Unbind());
            // Rebinding hix in frame 0 after the unbind gives 0x66 there, while its frame 1 starts
            // at zero, not at the old 0x55.
            hix.CurrentFrame = 0;
            hix.Bind(new BitData(8, 0x66), 0);
            hix.CurrentFrame = 1;
            Assert.Equal(0u, Trees.Value(hix.Read()));
            hix.Write(new BitData(8, 0x44));

            // another binding unbound: the others keep their frames
            Assert.True(cnt.Unbind());
            Assert.Equal(0x44u, Trees.Value(hix.Read()));
            // The root binding's frame 1 is separate from hix's: writing 1 over all 40 bits there
            // leaves hix's frame 0 value 0x66 intact.
            nav.CurrentFrame = 1;
            nav.Write(new BitData(40, 0x1));
            Assert.Equal(0x1UL, nav.Read().ToUInt64());
            hix.CurrentFrame = 0;
            Assert.Equal(0x66u, Trees.Value(hix.Read()));
        }

        /// <summary>
        /// Frame 1, written with 0xBEEF, shows through child reads too, with a giving 0xEF, while
        /// frame 0 keeps 0x1234. Frames belong to the bindings of the shared context, so a second
        /// navigator working in frame 2 does not disturb frame 0.
        /// </summary>
        [Fact]
        public void J4_FramesHoldTheirOwnDataAndObjectsComeBack()
        {
            TreeNavContext context = new TreeNavContext();
            TreeNav nav = new TreeNav(Trees.Build(), context);
            nav.Bind(new BitData(16, 0x1234), 0);

            nav.CurrentFrame = 1;
            nav.Write(new BitData(16, 0xBEEF));
            Assert.Equal(0xBEEFu, Trees.Value(nav.Read()));
            Assert.Equal(0xEFu, Trees.Value(nav.Read("a")));
            nav.CurrentFrame = 0;
            Assert.Equal(0x1234u, Trees.Value(nav.Read()));

            // second shares the context and the vertex but works in frame 2. Its Bind there leaves
            // nav's frame 0 value unchanged.
            TreeNav second = new TreeNav(nav.BindingVertex, context) { CurrentFrame = 2 };
            second.Bind(new BitData(16, 0x5555), 0);
            Assert.Equal(0x5555u, Trees.Value(second.Read()));
            Assert.Equal(0x1234u, Trees.Value(nav.Read()));

            TreeNav x = nav.FindFirst("a.x");
            object payload = new object();
            // An object binding on x sits alongside the root data. After Unbind, x again reads the
            // low nibble 4 of 0x1234, and the root still reports a data binding.
            x.BindObj(payload);
            Assert.Equal(EBindingType.Obj, x.HasBinding);
            Assert.Same(payload, x.ReadObj());
            Assert.True(x.Unbind());
            Assert.Equal(EBindingType.None, x.HasBinding);
            Assert.Equal(0x4u, Trees.Value(x.Read()));
            Assert.Equal(EBindingType.Data, nav.HasBinding);
        }

        /// <summary>
        /// r gets its binding only after a has written frame 1. Even so, r can write and read its
        /// own frame 1 without touching a's 0x22, and its frame 0 keeps 1.
        /// </summary>
        [Fact]
        public void J4_DataBoundAfterFramesExistGetsFramesToo()
        {
            TreeNavContext context = new TreeNavContext();
            TreeVertex root = Trees.Build();
            TreeNav a = new TreeNav(root, context).FindFirst("a");
            a.Bind(new BitData(8, 0x11), 0);
            a.CurrentFrame = 1;
            a.Write(new BitData(8, 0x22));

            TreeNav r = new TreeNav(root, context).FindFirst("r");
            r.Bind(new BitData(2, 0x1), 0);
            r.CurrentFrame = 1;
            r.Write(new BitData(2, 0x2));
            Assert.Equal(0x2u, Trees.Value(r.Read()));
            Assert.Equal(0x22u, Trees.Value(a.Read()));
            r.CurrentFrame = 0;
            Assert.Equal(0x1u, Trees.Value(r.Read()));
        }

        /// <summary>
        /// c0 reaches c through r[0] and so carries subscript 0 in its ancestry, while plain sits
        /// on the same vertex with none.
        /// </summary>
        [Fact]
        public void J4_UnbindWithOrWithoutTheSubscriptAncestry()
        {
            TreeNavContext context = new TreeNavContext();
            TreeNav c0 = new TreeNav(Trees.ArrayOfBlocks(), context).FindFirst("r[0].c");
            TreeNav plain = new TreeNav(c0.BindingVertex, context);

            // a navigator without ancestry unbinds the only binding of its vertex
            c0.Bind(new BitData(2, 0x1), 0);
            Assert.True(plain.Unbind());
            // The binding made through c0 is gone, so c0 has nothing to read.
            Assert.Null(c0.Read());

            // once the binding is gone, nothing is left to unbind
            c0.Bind(new BitData(2, 0x1), 0);
            Assert.True(c0.Unbind());
            Assert.False(plain.Unbind());
        }

        /// <summary>
        /// Frame 3 was never written, so reading it throws. Merging a navigator that has a written
        /// frame 1 with one that has not into tree m throws as well.
        /// </summary>
        [Fact]
        public void J4_MissingFramesAndMergedFramesAreRefused()
        {
            TreeNav nav = Trees.Bound();
            nav.CurrentFrame = 3;
            Assert.Throws<DataTreeException>(() => nav.Read());

            TreeNav framed = Trees.Bound();
            framed.CurrentFrame = 1;
            framed.Write(new BitData(16, 0));
            Assert.Throws<DataTreeException>(() => F.CreateMergedTree(new List<TreeNav> { Trees.Bound(), framed }, "m"));
        }

        /// <summary>
        /// ChipXml gives ctrl the value 0x5A, 01011010, so mode, bits 2..1, is 01 and names RUN.
        /// Writing SLEEP, value 2, sets bit 2 and clears bit 1, turning ctrl into 0x5C. Names
        /// without an entry throw.
        /// </summary>
        [Fact]
        public void J5_ValueEnumerationsTranslateBothWays()
        {
            TreeNav nav = TreeFactory.Default.CreateTreeFromXml(Trees.ChipXml);
            Assert.Equal("RUN", nav.ReadValEnum("ctrl.mode"));
            nav.WriteValEnum("SLEEP", "ctrl.mode");
            Assert.Equal(0x2u, Trees.Value(nav.Read("ctrl.mode")));
            Assert.Equal(0x5Cu, Trees.Value(nav.Read("ctrl")));
            Assert.Throws<DataTreeException>(() => nav.WriteValEnum("NOPE", "ctrl.mode"));

            ValEnums plain = nav.FindFirst("ctrl.mode").ValEnums;
            // Translation goes by numeric value, not width: a 32-bit 1 still names RUN. 3 has no
            // entry, so TryTranslateValue returns false.
            Assert.Equal("RUN", plain.TranslateValue(new BitData(32, 1)));
            Assert.True(plain.TryTranslateValue(new BitData(2, 0), out string name, out string _));
            Assert.Equal("IDLE", name);
            Assert.False(plain.TryTranslateValue(new BitData(2, 3), out _, out _));
            Assert.Equal(0x2u, Trees.Value(plain.TranslateString("SLEEP")));
            // Name lookups here are case-sensitive, unlike tag lookups, so sleep gives null.
            Assert.Null(plain.TranslateString("sleep"));
            Assert.Equal(new[] { "IDLE", "RUN", "SLEEP" }, plain.GetEnumStrings());
        }

        /// <summary>
        /// 5 is 0101, flags 1 and 4, so both A and C are named, while 0 matches the NONE entry
        /// exactly.
        /// </summary>
        [Fact]
        public void J5_FlagsEnumerationsNameEverySetFlag()
        {
            ValEnums flags = new ValEnums(new Dictionary<BitData, ValEnumEntry>
            {
                { new BitData(4, 0), new ValEnumEntry { EnumString = "NONE" } },
                { new BitData(4, 1), new ValEnumEntry { EnumString = "A" } },
                { new BitData(4, 4), new ValEnumEntry { EnumString = "C" } },
            }, "flags", true);
            Assert.True(flags.TryTranslateFlagsValue(new BitData(4, 5), out List<string> names, out _));
            Assert.Equal(new[] { "A", "C" }, names);
            Assert.True(flags.TryTranslateFlagsValue(new BitData(4, 0), out names, out _));
            Assert.Equal(new[] { "NONE" }, names);
            // with no named flag set, the zero entry names the value
            Assert.True(flags.TryTranslateFlagsValue(new BitData(4, 2), out names, out _));
            Assert.Equal(new[] { "NONE" }, names);
        }

        /// <summary>
        /// Tag lookup ignores key case, but GetTagKeys keeps the case given. The description is
        /// held as the _description tag after the other tags, so it shows up in the keys and in the
        /// flat key and value array.
        /// </summary>
        [Fact]
        public void J6_TagsAreCaseInsensitiveAndDescriptionIsATag()
        {
            TreeNav nav = Trees.Bound();
            TreeNav r = nav.FindFirst("r");
            Assert.True(r.HasTag("K"));
            Assert.Equal("v", r.GetTagValue("k"));
            Assert.Equal("arr", r.Description);
            Assert.Equal(new[] { "k", "_description" }, r.GetTagKeys());
            Assert.Equal(new[] { "k", "v", "_description", "arr" }, r.GetTagsAsFlatArray());

            r.SetTag("unit", "c0");
            // A null value removes the tag, matched case-insensitively against k.
            r.SetTag("K", null);
            Assert.False(r.HasTag("k"));
            Assert.True(r.TryGetTagValue("UNIT", out string unit));
            Assert.Equal("c0", unit);
            // Description and the _description tag hold one value, so a write through either is
            // seen through both.
            r.Description = "changed";
            Assert.Equal("changed", r.GetTagValue("_description"));

            TreeVertex vertex = nav.FindFirst("a").BindingVertex;
            // SetTags takes alternating keys and values. InitTags then replaces the whole set,
            // leaving one pair.
            vertex.SetTags(new[] { "p", "1", "q", "2" });
            Assert.Equal(new[] { "p", "q" }, vertex.GetTagKeys());
            vertex.InitTags(new Dictionary<string, string> { { "only", "x" } });
            Assert.Equal(new[] { new KeyValuePair<string, string>("only", "x") }, vertex.GetTagsAsKeyValuePairs());
        }

        /// <summary>
        /// A borrowed vertex made with a descriptor gets its own name and tags, without plain's
        /// mode tag. It still resolves keys regardless of case and lists them as written. One made
        /// without a descriptor refuses a rename. A borrowed child under a petrified parent refuses
        /// Size and CustomId changes.
        /// </summary>
        [Fact]
        public void J6_MissingTagsAreNullAndShellsKeepTheVertexRules()
        {
            TreeVertex plain = F.CreateVertex("plain", 4, 0);
            Assert.Null(plain.GetTagValue("colour"));
            plain.SetTag("mode", "dc");
            Assert.Null(plain.GetTagValue("colour"));

            TreeVertex named = F.CreateBorrowedVertex(plain, new TreeVertexDescriptor { Name = "named", Tags = new Dictionary<string, string> { { "Colour", "red" } } });
            Assert.Equal("red", named.GetTagValue("colour"));
            named.SetTag("MODE", "ac");
            Assert.Equal("ac", named.GetTagValue("mode"));
            Assert.Equal(new[] { "Colour", "MODE" }, named.GetTagKeys());

            TreeVertex shell = F.CreateBorrowedVertex(plain);
            Assert.Throws<DataTreeVertexPropertyException>(() => shell.Name = "other");
            Assert.Equal("plain", plain.Name);

            TreeVertex top = F.CreateVertex("top", 8, 0);
            top.AddBorrowedChild(plain, new TreeVertexDescriptor { Name = "blk2", Offset = 4 });
            top.Petrify();
            TreeVertex blk2 = top.GetChild(0);
            // blk2's size 4 comes from plain, since the descriptor gave only a name and an offset.
            Assert.Throws<DataTreePetrifiedException>(() => blk2.Size = 2);
            Assert.Throws<DataTreePetrifiedException>(() => blk2.CustomId = 9);
            Assert.Equal(4, blk2.Size);
            Assert.Equal(0, blk2.CustomId);
        }

        /// <summary>
        /// A shell over a whole tree root, made without a descriptor, throws on SetTag; ThrowsAny
        /// also accepts subtypes of DataTreeException.
        /// </summary>
        [Fact]
        public void J6_BorrowedShellRefusesTagWrites()
        {
            TreeVertex shell = F.CreateBorrowedVertex(Trees.Build());
            Assert.ThrowsAny<DataTreeException>(() => shell.SetTag("k", "v"));
        }
    }
}
