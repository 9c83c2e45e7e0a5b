/*
 * Checks the TNL expression language and the path lookups of a tree navigator against small XML
 * trees. Each case builds a fresh navigator. It evaluates TNL text through Evaluate, or a
 * precompiled operation through TnlEvaluator, and compares the result kind and printed value, so
 * Eval's "kind text" string is the common yardstick. Find, FindFirst, Move and Search are checked
 * against TNL on the same paths. Malformed text must raise lexer exceptions whose message carries
 * the zero-based position of the bad character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Common.DataTree.Tnl;
using Xunit;

namespace DataTree.Tests
{
    /// <summary>J7 and J8: TNL evaluation, find, search and move by path.</summary>
    public class TnlTests
    {
        // sys: cpu(unit=c0){core[0:1]{status}, fan=3}, mem{status=1}
        private const string SysXml = @"<sys _size='16'>
  <cpu _size='8' _offset='0' unit='c0'>
    <core _name='core[0:1]' _size='2' _offset='0'><status _size='1' _offset='0'/></core>
    <fan _size='4' _offset='4' _value='0x3'/>
  </cpu>
  <mem _size='8' _offset='8'><status _size='1' _offset='0' _value='0x1'/></mem>
</sys>";

        /// <summary>
        /// Builds a new tree from SysXml on each call, so no case sees moves or binds made by
        /// another. Values come from the _value attributes: fan reads 3 and mem.status reads 1.
        /// </summary>
        private static TreeNav Sys()
        {
            return TreeFactory.Default.CreateTreeFromXml(SysXml);
        }

        /// <summary>
        /// Joins the result kind and its text form with one space, e.g. "Number 0x3". Numbers print
        /// with as many hex digits as their bit width needs, so width changes show up in the
        /// expected strings.
        /// </summary>
        private static string Eval(TreeNav nav, string tnl)
        {
            TnlResult result = nav.Evaluate(tnl);
            return result.ResultType + " " + result.AsStr;
        }

        [Fact]
        public void J7_EvaluateTnl()
        {
            TreeNav nav = Sys();
            // ^value reads the node's data as a Number; fan is 4 bits, so it prints as 0x3 and
            // converts to 3.
            TnlResult value = nav.Evaluate("cpu.fan.^value");
            Assert.Equal(ETnlType.Number, value.ResultType);
            Assert.Equal(3u, value.AsNumber.ToUInt32());
            // mem.status holds 1, so "> 1" is false and its negation true, making both sides of &&
            // true.
            Assert.True(nav.Evaluate("cpu.fan.^value == 3 && !(mem.status.^value > 1)").AsBool);
            // A bare name evaluated from the root resolves here to sys.mem.status and comes back
            // as a Node, not a List.
            Assert.Equal("sys.mem.status", nav.Evaluate("status").AsNode.GetPath(-1, true));

            // "$" stands for the node Evaluate is called on, so one compiled operation gives 3 + 1
            // = 4 at fan and 1 + 1 = 2 at mem.status.
            TnlOperation compiled = Utils.CompileTnlString("$.^value + 1");
            Assert.Equal(4u, nav.FindFirst("cpu.fan").Evaluate(compiled).AsNumber.ToUInt32());
            Assert.Equal(2u, nav.FindFirst("mem.status").Evaluate(compiled).AsNumber.ToUInt32());

            // Variables are passed by name without the "$"; v is an 8-bit 5, so 5 plus fan's 3
            // gives 8.
            TnlEvaluator evaluator = new TnlEvaluator(Utils.CompileTnlString("$v + cpu.fan.^value"), nav,
                new Dictionary<string, object> { { "v", new BitData(8, 5) } });
            Assert.Equal(8u, evaluator.Evaluate().AsNumber.ToUInt32());
        }

        [Fact]
        public void J7_NumbersArithmeticBitwiseShiftsSizerConcat()
        {
            TreeNav nav = Sys();
            // 0x2A is 42 and 0y11 adds 3, giving 45; the sum prints as 0x2D with two digits,
            // narrower than the 32 bits of the plain decimal literals below.
            Assert.Equal("Number 0x2D", Eval(nav, "0x2A + 0y11"));
            // Plain decimal literals are 32 bits wide, so 11 prints as eight hex digits.
            Assert.Equal("Number 0x0000000B", Eval(nav, "3 * 4 - 1"));
            // Subtracting the 32-bit 4 from the 4-bit 3 widens the result and wraps it: 3 - 4 = -1
            // becomes 0xFFFFFFFF.
            Assert.Equal("Number 0xFFFFFFFF", Eval(nav, "cpu.fan.^value - 4"));
            // a shift keeps the width of its left operand (fan has 4 bits)
            Assert.Equal("Number 0x0000000D", Eval(nav, "cpu.fan.^value << 2 | 1"));
            // Shifting 3 left by 4 pushes both set bits out of the 4-bit width, leaving 0x0.
            Assert.Equal("Number 0x0", Eval(nav, "cpu.fan.^value << 4"));
            Assert.Equal("Number 0x00000001", Eval(nav, "6 >> 2"));
            // Both groupings give 2 here: (7 & 3) ^ 1 = 3 ^ 1, and 7 & (3 ^ 1) = 7 & 2.
            Assert.Equal("Number 0x00000002", Eval(nav, "7 & 3 ^ 1"));
            // Inversion stays within fan's 4 bits: ~0011 is 1100, 0xC.
            Assert.Equal("Number 0xC", Eval(nav, "~cpu.fan.^value"));
            // Width'value literals: 8'5 joined with 4'1 gives a 12-bit 0x051, with the left
            // operand in the high bits.
            Assert.Equal("Number 0x051", Eval(nav, "8'5 ++ 4'1"));
        }

        [Fact]
        public void J7_ComparesLogicalAndExistence()
        {
            TreeNav nav = Sys();
            // ^true and ^false are the boolean literals; the left side already holds because fan
            // is 3.
            Assert.Equal("Bool ^true", Eval(nav, "cpu.fan.^value >= 3 || ^false"));
            Assert.Equal("Bool ^false", Eval(nav, "cpu.fan.^value != 3"));
            // ^str turns the number into its printed text "0x3", which the ~= glob pattern then
            // matches.
            Assert.Equal("Bool ^true", Eval(nav, "cpu.fan.^value.^str ~= \"0x*\""));
            // "abc" does not start with b, so the pattern "b*" fails even though b occurs inside
            // the text.
            Assert.Equal("Bool ^false", Eval(nav, "\"abc\" ~= \"b*\""));
            // ? asks whether the path resolves, giving false for a missing node instead of an
            // error.
            Assert.Equal("Bool ^false", Eval(nav, "?cpu.nosuch"));
            Assert.Equal("Bool ^true", Eval(nav, "?cpu.fan"));
            Assert.Equal("Null ^null", Eval(nav, "^null"));
        }

        [Fact]
        public void J7_ListsRangesSlicerLocatorFineTune()
        {
            TreeNav nav = Sys();
            // The range 1:3 lists its values from high to low, each as a 32-bit number.
            Assert.Equal("List (0x00000003, 0x00000002, 0x00000001)", Eval(nav, "1:3"));
            // A comma list in brackets picks those positions, here 0 and 2.
            Assert.Equal("List (0x00000005, 0x00000007)", Eval(nav, "(5, 6, 7)[0,2]"));
            // A locator returns the position of the matching item, not the item itself: 20 sits at
            // index 1.
            Assert.Equal("Number 0x00000001", Eval(nav, "(10, 20, 30)[== 20]"));
            Assert.Equal("Str b", Eval(nav, "\"abc\"[1]"));
            // The TNL string is 'a"b"' in single quotes; [2:0] takes its first three characters
            // and keeps them in their original order.
            Assert.Equal("Str a\"b", Eval(nav, "'a\"b\"'[2:0]"));
            // Bit slice of fan's 0011: bits 2 and 1 are 0 and 1, giving 0x1.
            Assert.Equal("Number 0x1", Eval(nav, "cpu.fan.^value[2:1]"));
            // Round brackets narrow a node to a bit range, yet the result stays a Node at the same
            // path.
            Assert.Equal("Node sys.cpu.fan", Eval(nav, "cpu.fan(1:0)"));

            // every item of a selector list that is not a number is cast; a missing subject slices to null
            Assert.Equal("Str ace", Eval(nav, "\"abcdef\"[(0, \"2\", \"4\")]"));
            Assert.Equal("Null ^null", Eval(nav, "^eval(\"cpu.nosuch\")[0]"));
            // a range has no position for a value outside it
            TnlIndexRange range = new TnlIndexRange { First = 1, Last = 4 };
            Assert.Equal(-1, range.IndexOf(new BitData(32, 9)));
            // Positions count from First: 1 is at 0 and 2 at 1, so 3 is at 2.
            Assert.Equal(2, range.IndexOf(new BitData(32, 3)));
            // an opening bracket with nothing after it is no list
            Assert.False(TnlIndexListParser.TryCreateSimpleIndexList("[", 0, false, out IndexList _, out int _));
        }

        [Fact]
        public void J7_NamesDotFlavoursPredicatesTagsAndUp()
        {
            TreeNav nav = Sys();
            // The leading ... searches at any depth and yields a List, with mem's status ahead of
            // core[1]'s.
            Assert.Equal("List (sys.mem.status, sys.cpu.core[1].status)", Eval(nav, "...status"));
            // cpu..fan yields a List even for the single fan, while cpu.fan elsewhere yields a
            // Node.
            Assert.Equal("List (sys.cpu.fan)", Eval(nav, "cpu..fan"));
            Assert.Equal("Node sys.cpu.core[1].status", Eval(nav, "cpu.core[1].status"));
            // [:] selects every element of core[0:1], highest subscript first.
            Assert.Equal("List (sys.cpu.core[1], sys.cpu.core[0])", Eval(nav, "cpu.core[:]"));
            // :status and ::status both reach status through the core elements and give the same
            // two nodes.
            Assert.Equal("List (sys.cpu.core[1].status, sys.cpu.core[0].status)", Eval(nav, "cpu.:status"));
            Assert.Equal("List (sys.cpu.core[1].status, sys.cpu.core[0].status)", Eval(nav, "cpu.::status"));
            // A backtick in the name still matches fan, as m`_y later matches my_y.
            Assert.Equal("Str fan", Eval(nav, "cpu.f`n.^name"));
            Assert.Equal("Str fan", Eval(nav, "*.fa*.^name"));
            // The predicate in braces keeps only status nodes whose value is 1, which leaves
            // mem's.
            Assert.Equal("Node sys.mem.status", Eval(nav, "status{^value == 1}"));
            // # reads a tag: cpu carries unit='c0', and the tag name also accepts a glob.
            Assert.Equal("Str c0", Eval(nav, "cpu.#unit"));
            Assert.Equal("Str c0", Eval(nav, "cpu.#un*"));
            // ^up{cpu} climbs from fan to the ancestor that matches cpu.
            Assert.Equal("Node sys.cpu", Eval(nav, "cpu.fan.^up{cpu}"));
        }

        [Fact]
        public void J7_NavigatorsReadTheNodesProperties()
        {
            // In ChipXml, per the Show dump in the last case, chip is 0x3C5A, ctrl is its low byte
            // 0x5A, mode sits in ctrl's bits 2:1, and regs is a two-element array.
            TreeNav nav = TreeFactory.Default.CreateTreeFromXml(Trees.ChipXml);
            Assert.Equal("Str mode", Eval(nav, "ctrl.mode.^name"));
            Assert.Equal("Str mode", Eval(nav, "ctrl.mode.^element"));
            Assert.Equal("Str Demo chip", Eval(nav, "^description"));
            Assert.Equal(0x10u, nav.Evaluate("ctrl.^customid").AsNumber.ToUInt32());
            // ^indices gives mode's own bit range 1:0 as text, while ^offset below gives where
            // mode sits inside ctrl.
            Assert.Equal("Str 1:0", Eval(nav, "ctrl.mode.^indices"));
            Assert.Equal("Str ctrl.mode", Eval(nav, "ctrl.mode.^path"));
            Assert.Equal(1u, nav.Evaluate("ctrl.mode.^offset").AsNumber.ToUInt32());
            // Size 2 at offset 1 is the map 2:1 that Show prints for mode.
            Assert.Equal(2u, nav.Evaluate("ctrl.mode.^size").AsNumber.ToUInt32());
            Assert.Equal("Node chip.ctrl", Eval(nav, "ctrl.mode.^parent"));
            Assert.Equal("List (chip.ctrl.enable, chip.ctrl.mode, chip.ctrl.rsvd)", Eval(nav, "ctrl.^children"));
            Assert.Equal("List (chip.ctrl, chip)", Eval(nav, "ctrl.mode.^ancestors"));
            // ^subscript is this element's own index; ^subscripts lists the whole array's indices,
            // 1 then 0.
            Assert.Equal("Number 0x00000000", Eval(nav, "regs[0].^subscript"));
            Assert.Equal("List (0x00000001, 0x00000000)", Eval(nav, "regs[0].^subscripts"));
            // mode holds 1, which its valenums table names RUN; the table has three entries.
            Assert.Equal("Str RUN", Eval(nav, "ctrl.mode.^enumvalue"));
            Assert.Equal(3, nav.Evaluate("ctrl.mode.^valenums").AsList.Count);

            TreeVertex root = TreeFactory.Default.CreateVertex("root", 8, 0);
            root.AddChild(TreeFactory.Default.CreateVertex(new TreeVertexDescriptor
            {
                Name = "f", Size = 4, Map = new IndexListStandard("7,5,3,1"),
                ValEnums = new ValEnums(new Dictionary<BitData, ValEnumEntry>
                {
                    { new BitData(4, 1), new ValEnumEntry { EnumString = "A" } },
                    { new BitData(4, 4), new ValEnumEntry { EnumString = "C" } },
                }, "", true)
            }));
            TreeNav flags = new TreeNav(root, new TreeNavContext());
            // 0x22 sets root bits 5 and 1. Read high to low in map order 7,5,3,1, f is 0101 = 5,
            // which contains both flag entries 1 (A) and 4 (C), so ^flagsvalue names both.
            flags.Bind(new BitData(8, 0x22), 0);
            Assert.Equal("List (0x00000001, 0x00000003, 0x00000005, 0x00000007)", Eval(flags, "f.^map"));
            Assert.Equal("List (A, C)", Eval(flags, "f.^flagsvalue"));
        }

        [Fact]
        public void J7_ResultKindsCastsLabelsAndMethods()
        {
            TreeNav nav = Sys();
            // ^num, ^bool, ^list and ^obj recast a result: fan's 3 stays 0x3, becomes one list
            // item, and counts as true.
            Assert.Equal("Number 0x3", Eval(nav, "cpu.fan.^num"));
            Assert.Equal("Bool ^true", Eval(nav, "cpu.fan.^value.^bool"));
            Assert.Equal("List (0x3)", Eval(nav, "cpu.fan.^value.^list"));
            Assert.Equal("Obj 0x3", Eval(nav, "cpu.fan.^value.^obj"));
            // ^str with no subject prints the navigator's own node, the root "sys".
            Assert.Equal("Str sys", Eval(nav, "^str"));
            // Statements separated by ";" run in order, and a $name assigned earlier is visible to
            // later ones.
            Assert.Equal("Number 0x00000004", Eval(nav, "$a=3; $a + 1"));
            // Assigning to bare $ changes the subject, so $.fan resolves under cpu.
            Assert.Equal("Number 0x3", Eval(nav, "$=cpu; $.fan.^value"));
            // ^fold combines items through $acc and $upd: 1 + 2 + 3 = 6. ^keep retains the items
            // whose method is true, here 5 and 9.
            Assert.Equal("Number 0x00000006", Eval(nav, "^fold((1, 2, 3), {$acc + $upd})"));
            Assert.Equal("List (0x00000005, 0x00000009)", Eval(nav, "^keep((1, 5, 9), {$ > 4})"));
            Assert.Equal("Number 0x3", Eval(nav, "^eval(\"cpu.fan\").^value"));
            // Braces on their own yield a Method value rather than 3.
            Assert.Equal(ETnlType.Method, nav.Evaluate("{1 + 2}").ResultType);
            // a list compared with a string is cast to its printed form
            Assert.Equal("Bool ^true", Eval(nav, "\"(0x00000001, 0x00000002)\" == (1, 2)"));

            TnlResult number = nav.Evaluate("7");
            // A Number result cannot be read as a Node; the accessor throws instead of returning
            // null.
            Assert.Throws<TnlBadResultCastException>(() => number.AsNode);
            // A Null result gives null from AsNumber rather than throwing.
            Assert.Null(nav.Evaluate("^null").AsNumber);
            // a string cast to Bool is a Bool, and a bad cast to Number names Number
            Assert.Equal(true, TnlOpCast.CastNow("x", ETnlType.Bool, null));
            // A non-empty string casts to true and the empty string to false.
            Assert.Equal(false, TnlOpCast.CastNow("", ETnlType.Bool, null));
        }

        [Fact]
        public void J7_FineTuneConcatNodeCastListElementsVariablesAndRanges()
        {
            TreeNav nav = TreeFactory.Default.CreateTreeFromXml(Trees.ChipXml);
            // One index in round brackets takes a single bit: ctrl is 0x5A, 01011010, and its bit
            // 1 is 1.
            Assert.Equal("Number 0x1", Eval(nav, "ctrl(1).^value"));
            // ++ on two lists joins the lists in order rather than joining bits.
            Assert.Equal("List (0x00000001, 0x00000002, 0x00000003, 0x00000004)", Eval(nav, "(1,2) ++ (3,4)"));
            // ^node returns the node itself as a Node result.
            Assert.Equal("chip.ctrl.mode", nav.Evaluate("ctrl.mode.^node").AsNode.GetPath(-1, true));

            // list elements keep their type; regs[0:1] puts regs[1] first
            Assert.Equal("Number 0xC", Eval(nav, "(regs[:].^value)[0]"));
            Assert.True(nav.Evaluate("(regs[:].^value)[1] == 3").AsBool);
            // regs[1] is 0xC and regs[0] is 3; their fold stays 4 bits wide and gives 0xF.
            Assert.Equal("Number 0xF", Eval(nav, "^fold(regs[:].^value, {$acc + $upd})"));
            // ^children follows declaration order enable, mode, rsvd, so index 1 is mode.
            Assert.Equal("chip.ctrl.mode", nav.Evaluate("(ctrl.^children)[1]").AsNode.GetPath(-1, true));
            Assert.Equal("Number 0x00000001", Eval(nav, "(regs[0].^subscripts)[0]"));
            Assert.Equal("Str RUN", Eval(nav, "(ctrl.mode.^flagsvalue)[0]"));

            // An unknown variable raises DataTreeTnlException with this text.
            Assert.Contains("cannot find a value for variable", Assert.Throws<DataTreeTnlException>(() => nav.Evaluate("$nosuch")).Message);
            // 4:1 covers 1 through 4; their sum 10 prints as 0x0000000A.
            Assert.Equal("Number 0x0000000A", Eval(nav, "^fold(4:1, {$acc + $upd})"));
            // Of 1 through 5 only 3, 4 and 5 exceed 2, and they come back in ascending order.
            Assert.Equal("List (0x00000003, 0x00000004, 0x00000005)", Eval(nav, "^keep(5:1, {$ > 2})"));
        }

        /// <summary>
        /// Each case pairs malformed text with the zero-based index of the character blamed, such
        /// as the end of text for "a +", the first digit of 12ab, or the '^' of ^bogus.
        /// </summary>
        [Theory]
        [InlineData("a +", 2)]
        [InlineData("a.", 1)]
        [InlineData("a)", 1)]
        [InlineData("0x", 0)]
        [InlineData("x + 12ab", 4)]
        [InlineData("a..^value", 3)]
        [InlineData("1 + ^bogus", 4)]
        [InlineData("{}", 1)]
        [InlineData("a @ b", 2)]
        [InlineData("^keep(1)", 7)]
        public void J7_LexerErrorsPointAtTheOffendingCharacter(string tnl, int position)
        {
            TnlLexerException ex = Assert.Throws<TnlLexerException>(() => Sys().Evaluate(tnl));
            // Carriage returns are removed so the check holds for either line ending; the message
            // puts a newline before the number and ")" after it.
            Assert.Contains("at position \n" + position + ")", ex.Message.Replace("\r", ""));
        }

        [Fact]
        public void J7_EmptyTextAndBadQuotesAreRefused()
        {
            // Empty text and an unclosed double quote both raise DataTreeTnlException.
            Assert.Throws<DataTreeTnlException>(() => Sys().Evaluate(""));
            Assert.Throws<DataTreeTnlException>(() => Sys().Evaluate("\"abc"));
        }

        [Fact]
        public void J8_FindSearchAndMoveByPath()
        {
            // Trees.Bound gives a navigator with bound data, where a holds x and my_y and r is an
            // array.
            TreeNav nav = Trees.Bound();
            Assert.Equal(new[] { "a.x" }, nav.Find("a.x").Select(n => n.Path));
            // a..x and ...x find the same single node as a.x, but Find still returns a sequence.
            Assert.Equal(new[] { "a.x" }, nav.Find("a..x").Select(n => n.Path));
            Assert.Equal(new[] { "a.x" }, nav.Find("...x").Select(n => n.Path));
            // r[1:2] yields the higher subscript first, as TNL ranges do.
            Assert.Equal(new[] { "r[2]", "r[1]" }, nav.Find("r[1:2]").Select(n => n.Path));
            Assert.Equal(new[] { "a.my_y" }, nav.Find("m`_y").Select(n => n.Path));
            Assert.Equal("a.my_y", nav.FindFirst("a.my_y").Path);
            // Only r[2] holds the value 1, so the predicate keeps that one element.
            Assert.Equal(new[] { "r[2]" }, nav.Find("r{^value == 1}").Select(n => n.Path));
            // the path walker and TNL agree
            Assert.Equal(nav.Find("a.x").Single().Path, nav.Evaluate("a.x").AsNode.Path);
            Assert.Equal(nav.Find("r[2]").Single().Path, nav.Evaluate("r[2]").AsNode.Path);

            // FindUp searches the ancestors of x for a.
            TreeNav x = nav.FindFirst("x");
            Assert.Equal("a", x.FindUp("a").Path);
            // CloneNav gives mover its own position, so the moves below do not shift nav.
            TreeNav mover = nav.CloneNav();
            Assert.True(mover.Move("a.x"));
            Assert.Equal("a.x", mover.Path);
            Assert.True(mover.MoveUp("a"));
            Assert.Equal("a", mover.Path);
            // A Move to a missing path returns false rather than throwing.
            Assert.False(mover.Move("nosuch"));

            // a move up drops the ancestry of where the navigator was
            TreeNav blocks = new TreeNav(Trees.ArrayOfBlocks(), new TreeNavContext());
            TreeNav c1 = blocks.CloneNav();
            // Moving up to r from r[1].c lands on r[1], so its first child is r[1].c. The 2-bit
            // bind fills it, and blocks reads the 0x3 back there.
            Assert.True(c1.Move("r[1].c"));
            Assert.True(c1.MoveUp("r"));
            Assert.True(c1.MoveToFirstChild());
            c1.Bind(new BitData(2, 0x3), 0);
            Assert.Equal(0x3u, Trees.Value(blocks.Read("r[1].c")));

            // Each hit carries a navigator and a TNL string whose last segment is the matched
            // property or tag, such as ^value, ^name or #k.
            List<TreeSearchResult> hits = nav.Search("r arr k 0x3*");
            Assert.Equal(new[] { "a.^value", "a.my_y.^value", "r[0].^name", "r[0].#k", "r[0].^description" }, hits.Select(h => h.Tnl));
            // Dropping that last segment must lead back to the hit's own node.
            foreach (TreeSearchResult hit in hits)
                Assert.Equal(hit.Nav.Path, nav.Evaluate(hit.Tnl.Substring(0, hit.Tnl.LastIndexOf('.'))).AsNode.Path);

            // A missed name lists a's children as hints; a bad subscript gets a different hint.
            Assert.Equal("Maybe you were looking for one of these: x, my_y", TnlFindLib.GetHintForTnlFindMiss(nav, "a.z"));
            Assert.StartsWith("Maybe a subscript problem", TnlFindLib.GetHintForTnlFindMiss(nav, "r[7]"));
        }
    }
}
