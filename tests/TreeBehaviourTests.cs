/*
 * Exercises how a tree navigator walks, enters, loads, shares and copies vertices. Small trees are
 * built with TreeFactory.Default or taken from Trees and wrapped in a TreeNav, with a
 * TreeNavContext where data is bound. They are then moved, visited, read or written. The nested
 * Recorder, Gate and Loader classes hook into visiting, entering and lazy loading and count their
 * calls, so the asserts check both results and how often each hook ran. Later cases cover borrowed
 * vertices, merged trees, deep and remote copies, petrified trees and the Show text.
 */
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Xunit;

namespace DataTree.Tests
{
    /// <summary>J9-J15: visitors, enter behaviour, lazy loading, borrowed and merged trees, copies, petrify, show.</summary>
    public class TreeBehaviourTests
    {
        /// <summary>
        /// Short alias for the shared default factory.
        /// </summary>
        private static readonly TreeFactory F = TreeFactory.Default;

        /// <summary>
        /// Records the Id of each visited node, so the list shows the visit order.
        /// </summary>
        private class Recorder : ITreeVisitor
        {
            public readonly List<string> Ids = new List<string>();

            public void Visit(TreeNav nav)
            {
                Ids.Add(nav.Id);
            }
        }

        /// <summary>
        /// Counts each OnEnter call in Asked and answers with Allow, which a case can flip between
        /// moves. Clone returns the same instance, so every copy shares Allow and the counter.
        /// </summary>
        private class Gate : IVertexEnterBehavior
        {
            public bool Allow = true;
            public int Asked;

            public bool OnEnter(TreeNav nav, TreeVertex vertex)
            {
                Asked++;
                return Allow;
            }

            public IVertexEnterBehavior Clone()
            {
                return this;
            }
        }

        /// <summary>
        /// Counts OnLoad calls. DeferProps reports Tags, and the lazy cases show the name is
        /// readable before loading while reading a tag triggers the load. Each load builds a fresh
        /// 8-bit lazy vertex with tag t=1 and one child inner.
        /// </summary>
        private class Loader : IVertexLoader
        {
            public int Loads;

            public ELazyLoadDeferProps DeferProps
            {
                get { return ELazyLoadDeferProps.Tags; }
            }

            public TreeVertex OnLoad()
            {
                Loads++;
                TreeVertex loaded = F.CreateVertex(new TreeVertexDescriptor
                {
                    Name = "lazy", Size = 8, Offset = 0, Tags = new Dictionary<string, string> { { "t", "1" } }
                });
                loaded.AddChild(F.CreateVertex("inner", 8, 0));
                return loaded;
            }
        }

        [Fact]
        public void J9_VisitorsSeeEveryNodeOnceInOrder()
        {
            TreeNav nav = Trees.Bound();
            Recorder breadth = new Recorder();
            nav.Visit(breadth);
            // Visit goes breadth first: root, then its children a and r[0] to r[3], then a's
            // children x and my_y.
            Assert.Equal(new[] { "root", "a", "r[0]", "r[1]", "r[2]", "r[3]", "x", "my_y" }, breadth.Ids);

            Recorder pre = new Recorder();
            // VisitDepthFirst without a flag is pre-order; CloneNav gives each walk its own
            // navigator.
            nav.CloneNav().VisitDepthFirst(pre);
            Assert.Equal(new[] { "root", "a", "x", "my_y", "r[0]", "r[1]", "r[2]", "r[3]" }, pre.Ids);

            List<string> post = new List<string>();
            // Passing true gives post-order, children before their parent, so root comes last.
            nav.CloneNav().VisitDepthFirst(n => post.Add(n.Id), true);
            Assert.Equal(new[] { "x", "my_y", "a", "r[0]", "r[1]", "r[2]", "r[3]", "root" }, post);
        }

        [Fact]
        public void J9_PostOrderWalksStayInTheirSubtreeAndReplacedChildrenAreFound()
        {
            TreeVertex bay = F.CreateVertex("bay", 8, 0);
            for (int i = 0; i < 5; i++)
                bay.AddChild(F.CreateVertex("c" + i, 1, i));
            // ReplaceChild swaps by index, so z0 takes c0's place and the old name no longer
            // resolves.
            Assert.True(bay.ReplaceChild(0, F.CreateVertex("z0", 1, 0)));
            TreeNav atBay = new TreeNav(bay);
            Assert.True(atBay.HasChild("z0"));
            Assert.False(atBay.MoveToChild("c0"));

            TreeVertex plant = F.CreateVertex("plant", 16, 0);
            TreeVertex boiler = F.CreateVertex("boiler", 8, 0);
            boiler.AddChild(F.CreateVertex("temp", 4, 0));
            boiler.AddChild(F.CreateVertex("valve", 4, 4));
            // pump is an array with subscripts 1:0 beside boiler, outside boiler's subtree.
            TreeVertex pump = F.CreateVertex(new TreeVertexDescriptor { Name = "pump", Size = 2, Offset = 8, Subscripts = new IndexListStandard("1:0") });
            pump.AddChild(F.CreateVertex("rpm", 2, 0));
            plant.AddChild(boiler);
            plant.AddChild(pump);
            plant.AddChild(F.CreateVertex("alarm", 1, 12));
            TreeNav nav = new TreeNav(plant);
            Assert.True(nav.MoveToChild("boiler"));
            List<string> post = new List<string>();
            // Started at boiler, the post-order walk covers only boiler's subtree, not pump or
            // alarm.
            nav.VisitDepthFirst(n => post.Add(n.Id), true);
            Assert.Equal(new[] { "temp", "valve", "boiler" }, post);

            // started on a leaf, the walk visits the leaf alone
            Assert.True(nav.MoveToParent() && nav.MoveToChild("alarm"));
            post.Clear();
            nav.VisitDepthFirst(n => post.Add(n.Id), true);
            Assert.Equal(new[] { "alarm" }, post);
        }

        [Fact]
        public void J10_EnterBehaviourDecidesTheMove()
        {
            Gate gate = new Gate();
            TreeVertex root = F.CreateVertex("root", 8, 0);
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "a", Size = 4, Offset = 0, EnterBehavior = gate }));
            root.AddChild(F.CreateVertex("b", 4, 4));

            TreeNav nav = new TreeNav(root);
            // Entering a asks the gate once.
            Assert.True(nav.MoveToFirstChild());
            Assert.Equal("a", nav.Id);
            Assert.Equal(1, gate.Asked);

            gate.Allow = false;
            TreeNav refused = new TreeNav(root);
            // A refused entry returns false and leaves the navigator on root.
            Assert.False(refused.MoveToChild("a"));
            Assert.Equal("root", refused.Id);
            // the refused child is skipped and the next one entered
            Assert.True(refused.MoveToFirstChild());
            Assert.Equal("b", refused.Id);
            // Asked reaches 3: once for the first entry, once for the refused MoveToChild, and
            // once more when MoveToFirstChild tries a before b.
            Assert.Equal(3, gate.Asked);
        }

        [Fact]
        public void J11_LazyVertexLoadsOnceOnFirstUse()
        {
            Loader loader = new Loader();
            TreeVertex root = F.CreateVertex("root", 8, 0);
            // The descriptor gives only a name and a loader; size, tags and children come from
            // OnLoad.
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "lazy", Loader = loader }));
            TreeNav nav = new TreeNav(root);
            Assert.True(nav.MoveToFirstChild());
            Assert.Equal("lazy", nav.Name);
            // Entering the vertex and reading its name have not called the loader.
            Assert.Equal(0, loader.Loads);

            // A tag is a deferred property, so reading it triggers the load; size 8 then comes
            // from the loaded vertex.
            Assert.Equal("1", nav.GetTagValue("t"));
            Assert.Equal(1, loader.Loads);
            Assert.Equal(8, nav.Size);
            Assert.True(nav.MoveToFirstChild());
            Assert.Equal("inner", nav.Id);
            // Entering the loaded child reuses the loaded vertex, so the count stays 1.
            Assert.Equal(1, loader.Loads);

            // a loaded vertex cloned without its subtree has no children
            Assert.False(new TreeNav(root.GetChild(0).CloneVertex("copy", false)).MoveToFirstChild());
            // Cloning the loaded vertex does not load again.
            Assert.Equal(1, loader.Loads);
        }

        [Fact]
        public void J10_EnterBehaviourBesideALoaderIsAskedOnEachEntry()
        {
            Gate gate = new Gate();
            Loader loader = new Loader();
            TreeVertex root = F.CreateVertex("root", 16, 0);
            // lazy sits at offset 8 of a 16-bit root, with both the gate and the loader attached.
            root.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "lazy", Offset = 8, EnterBehavior = gate, Loader = loader }));
            TreeNav nav = new TreeNav(root, new TreeNavContext());
            Assert.True(nav.MoveToFirstChild());
            Assert.Equal(1, gate.Asked);
            Assert.Equal(0, loader.Loads);
            // The bind comes before the load; the next child move loads once, and reading lazy
            // again still gives 0x5A.
            nav.Bind(new BitData(8, 0x5A), 0);
            Assert.True(nav.MoveToFirstChild());
            Assert.Equal(1, loader.Loads);
            Assert.True(nav.MoveToParent());
            Assert.Equal(0x5Au, Trees.Value(nav.Read()));

            gate.Allow = false;
            Assert.True(nav.MoveToParent());
            Assert.False(nav.MoveToChild("lazy"));
            // Asked is 2, so moving into inner and back up to lazy did not consult the gate. The
            // refused second entry also loads nothing.
            Assert.Equal(2, gate.Asked);
            Assert.Equal(1, loader.Loads);
        }

        [Fact]
        public void J12_BorrowedShellsKeepTheirOwnOffset()
        {
            TreeVertex baseVertex = Trees.Build();
            // The shell borrows baseVertex's structure but sits at offset 16 by its own
            // descriptor.
            TreeVertex shell = F.CreateBorrowedVertex(baseVertex, new TreeVertexDescriptor { Name = "sh", Offset = 16 });
            TreeVertex top = F.CreateVertex("top", 32, 0);
            top.AddChild(baseVertex);
            top.AddChild(shell);
            // sh2 borrows at offset 0, over the same bits as root.
            top.AddBorrowedChild(baseVertex, new TreeVertexDescriptor { Name = "sh2", Offset = 0 });
            TreeNav nav = new TreeNav(top, new TreeNavContext());
            // With 0xABCD1234, root.a and sh2.a read the low byte 0x34, while sh.a, 16 bits up,
            // reads 0xCD.
            nav.Bind(new BitData(32, 0xABCD1234), 0);

            Assert.Equal(0x34u, Trees.Value(nav.Read("root.a")));
            Assert.Equal(0xCDu, Trees.Value(nav.Read("sh.a")));
            Assert.Equal(0x34u, Trees.Value(nav.Read("sh2.a")));
            TreeNav sh = nav.FindFirst("sh");
            Assert.True(sh.IsBorrowed);
            // BaseVertex is the borrowed vertex instance itself.
            Assert.Same(baseVertex, sh.BaseVertex);
            Assert.False(nav.FindFirst("root").IsBorrowed);
            // Without a descriptor the shell takes the base's name.
            Assert.Equal("root", F.CreateBorrowedVertex(baseVertex).Name);
        }

        [Fact]
        public void J12_MergedTreesSitBackToBack()
        {
            TreeNav first = Trees.Bound(0x1111);
            TreeNav second = Trees.Bound(0x2222);
            // The first source takes the low bits: 0x1111 then 0x2222 give 0x22221111 in a 32-bit
            // root named m.
            TreeNav merged = F.CreateMergedTree(new List<TreeNav> { first, second }, "m");
            Assert.Equal("m", merged.Name);
            Assert.Equal(32, merged.Size);
            Assert.Equal(0x22221111u, Trees.Value(merged.Read()));
            Assert.True(merged.MoveToFirstChild());
            // The second source's root starts at offset 16, and its a reads that source's low byte
            // 0x22.
            Assert.True(merged.MoveToNextSiblingVertex());
            Assert.Equal(16, merged.Offset);
            Assert.Equal(0x22u, Trees.Value(merged.Read("a")));
        }

        [Fact]
        public void J12_MergesLeaveTheirSourcesAndCountArraysAndBorrowingNeedsAnId()
        {
            TreeNav[] parts = new TreeNav[3];
            for (int i = 0; i < 3; i++)
            {
                parts[i] = new TreeNav(F.CreateVertex("p" + i, 8, 0), new TreeNavContext());
                // The parts hold 0x11, 0x22 and 0x33.
                parts[i].Bind(new BitData(8, (uint)(0x11 * (i + 1))), 0);
            }
            // Merging places the parts low to high as 0x332211, and each source still reads its
            // own value afterwards.
            Assert.Equal(0x332211u, Trees.Value(F.CreateMergedTree(parts, "m").Read()));
            Assert.Equal(0x22u, Trees.Value(parts[1].Read()));
            Assert.Equal(0x33u, Trees.Value(parts[2].Read()));

            // a subtree named like the new root gives its children, an array counted whole
            TreeVertex chip = F.CreateVertex("chip", 12, 0);
            chip.AddChild(F.CreateVertex(new TreeVertexDescriptor { Name = "r", Size = 4, Offset = 0, Subscripts = new IndexListStandard("1:0") }));
            chip.AddChild(F.CreateVertex("f", 4, 8));
            TreeNav chipNav = new TreeNav(chip, new TreeNavContext());
            chipNav.FindFirst("r[0]").Bind(new BitData(4, 1), 0);
            chipNav.FindFirst("r[1]").Bind(new BitData(4, 2), 0);
            chipNav.FindFirst("f").Bind(new BitData(4, 3), 0);
            TreeNav delta = new TreeNav(F.CreateVertex("delta", 4, 0), new TreeNavContext());
            delta.Bind(new BitData(4, 0xD), 0);
            // The new root's name equals chipNav's root name, so chip's children are lifted into
            // the merge instead of nesting chip; delta follows at bit 12, giving 0xD321.
            TreeNav merged = F.CreateMergedTree(new List<TreeNav> { chipNav, delta }, "chip");
            Assert.Equal(0xD321u, Trees.Value(merged.Read()));
            List<string> children = new List<string>();
            for (bool ok = merged.MoveToFirstChild(); ok; ok = merged.MoveToNextSiblingVertex())
                children.Add(merged.Name + "@" + merged.Offset);
            // The r array counts as one child at offset 0, not one per subscript.
            Assert.Equal(new[] { "r@0", "f@8", "delta@12" }, children);

            DataTreeException missing = Assert.ThrowsAny<DataTreeException>(() =>
                F.CreateTreeFromXml("<t _size='8'><a _size='4' _offset='0'/><_borrow _vertex='nosuch' _name='z'/></t>"));
            Assert.Contains("No node with XML id 'nosuch'", missing.Message);
        }

        [Fact]
        public void J13_CopiesKeepEachSubscriptParentsAndShells()
        {
            TreeVertex dev = F.CreateVertex("dev", 24, 0);
            // lane[2:0] has three 4-bit elements from bit 8, after blk at 0; blk2 borrows blk at
            // bit 20.
            TreeVertex lane = F.CreateVertex(new TreeVertexDescriptor { Name = "lane", Size = 4, Offset = 8, Subscripts = new IndexListStandard("2:0") });
            lane.AddChild(F.CreateVertex("a", 2, 0));
            lane.AddChild(F.CreateVertex("b", 2, 2));
            dev.AddChild(lane);
            TreeVertex blk = F.CreateVertex("blk", 4, 0);
            dev.AddChild(blk);
            dev.AddBorrowedChild(blk, new TreeVertexDescriptor { Name = "blk2", Offset = 20 });
            TreeNav nav = new TreeNav(dev, new TreeNavContext());
            nav.FindFirst("lane[1]").Bind(new BitData(4, 0x7), 0);
            // lane[2] holds 0x5 = 0101, so its 2-bit a at offset 0 reads 01.
            nav.FindFirst("lane[2]").Bind(new BitData(4, 0x5), 0);

            // The deep copy keeps one value per subscript and links each child to its own array
            // element.
            TreeNav copy = F.CreateDeepCopyOfTree(nav);
            Assert.Equal(0x7u, Trees.Value(copy.Read("lane[1]")));
            Assert.Equal(0x5u, Trees.Value(copy.Read("lane[2]")));
            Assert.Equal(0x1u, Trees.Value(copy.Read("lane[2].a")));
            TreeNav a = copy.FindFirst("lane[2].a");
            Assert.True(a.MoveToParent());
            Assert.Equal("lane[2]", a.Id);
            // The borrowed shell keeps its own offset 20 in the copy.
            Assert.Equal(20, copy.FindFirst("blk2").Offset);
            // A copy of a navigator without bound data reads null.
            Assert.Null(F.CreateDeepCopyOfTree(new TreeNav(dev)).Read("lane[1]"));

            TreeVertex holder = F.CreateVertex("holder", 4, 0);
            holder.AddBorrowedChild(blk);
            // The clone of a borrowed child comes back with no parent.
            Assert.Null(holder.GetChild(0).CloneVertex().Parent);
        }

        [Fact]
        public void J13_CopiesAreIndependent()
        {
            TreeNav nav = Trees.Bound();
            TreeNav deep = F.CreateDeepCopyOfTree(nav);
            // Writing the deep copy leaves the original's 0x1234 unchanged.
            deep.Write(new BitData(16, 0xFFFF));
            Assert.Equal(0xFFFFu, Trees.Value(deep.Read()));
            Assert.Equal(0x1234u, Trees.Value(nav.Read()));

            // The remote copy prints the same dump as the original, yet writes to it stay
            // separate.
            TreeNav remote = F.CreateCopyOfRemoteTree(nav);
            Assert.Equal(nav.Show(EShowFormat.All, -1, true), remote.Show(EShowFormat.All, -1, true));
            remote.Write(new BitData(16, 0));
            Assert.Equal(0x1234u, Trees.Value(nav.Read()));

            // CloneVertex makes a new instance with the same dump; a name argument renames it and
            // false drops the children.
            TreeVertex clone = nav.BindingVertex.CloneVertex();
            Assert.NotSame(nav.BindingVertex, clone);
            Assert.Equal(new TreeNav(nav.BindingVertex).Show(EShowFormat.All, -1, true), new TreeNav(clone).Show(EShowFormat.All, -1, true));
            Assert.Equal("renamed", nav.BindingVertex.CloneVertex("renamed", false).Name);
            Assert.False(new TreeNav(nav.BindingVertex.CloneVertex("leaf", false)).HasChildren);
        }

        [Fact]
        public void J14_PetrifiedTreesRefuseChanges()
        {
            TreeVertex root = Trees.Build();
            // Petrify freezes the tree: adding children and setting properties on any vertex throw
            // DataTreePetrifiedException.
            root.Petrify();
            TreeNav nav = new TreeNav(root);
            Assert.True(nav.IsPetrified);
            Assert.Throws<DataTreePetrifiedException>(() => root.AddChild(F.CreateVertex("z")));
            Assert.Throws<DataTreePetrifiedException>(() => nav.Description = "d");
            Assert.Throws<DataTreePetrifiedException>(() => nav.FindFirst("a").Size = 4);
            Assert.Throws<DataTreePetrifiedException>(() => nav.FindFirst("a").Offset = 4);
            // A clone of a petrified vertex can be changed again.
            Assert.False(root.CloneVertex().IsPetrified);
        }

        [Fact]
        public void J15_ShowDumpsTheRequestedProperties()
        {
            TreeNav nav = TreeFactory.Default.CreateTreeFromXml(Trees.ChipXml);
            // chip's 0x3C5A gives ctrl the low byte 0x5A, and rsvd, map 7:3, is 0x5A >> 3 = 0x0B.
            // The high byte splits into regs[1] = 0xC and regs[0] = 0x3.
            string all = nav.Show(EShowFormat.All, -1, false);
            Assert.Equal(string.Join("\n", new[]
            {
                "chip(15:0) {map=-1, element='chip', customid=0x0, #vendor='acme', #_description='Demo chip'} = 0x3C5A",
                "  ctrl(7:0) {map=7:0, element='ctrl', customid=0x10, #access='RW'} = 0x5A",
                "    enable(0) {map=0:0, element='enable', customid=0x0} = 0x0",
                "    mode(1:0) {map=2:1, element='mode', customid=0x0, valenums=(('SLEEP',0x2), ('RUN',0x1), ('IDLE',0x0))} = 0x1 (RUN)",
                "    rsvd(4:0) {map=7:3, element='rsvd', customid=0x0} = 0x0B",
                "  regs[1](3:0) {map=11:8, element='regs', customid=0x0} = 0xC",
                "  regs[0](3:0) {map=11:8, element='regs', customid=0x0} = 0x3"
            }), all.Replace("\r", ""));

            // Depth 1 keeps chip and its direct children, and with true the regs array shows as
            // one line, regs[0:1], with value 0xC.
            string shallow = nav.Show(EShowFormat.Value, 1, true);
            Assert.Equal("chip = 0x3C5A\n  ctrl = 0x5A\n  regs[0:1] = 0xC", shallow.Replace("\r", ""));
            // __repr__ equals Show in Repr format with unlimited depth.
            Assert.Equal(nav.Show(EShowFormat.Repr, int.MaxValue), nav.__repr__());
            // ToString gives the node's Id, including its subscript.
            Assert.Equal("regs[0]", nav.FindFirst("regs[0]").ToString());
        }
    }
}
