/*
 * Defines the token tree that TnlLexer builds. Each token has an integer id taken from ETnlOpId
 * through TnlParserConstants, the source text it was read from, and its ordered operand tokens.
 * Subclasses add the decoded payload a token needs: a name matcher and dot kind, a tag matcher, a
 * locator operator, a label, an immediate string, number or bool, or a cast type. Binary operators
 * have children (left, right); slicer, fine-tune and locator tokens have (selection or match,
 * subject).
 */
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// The token ids that the compiler switches on, each equal to the ETnlOpId it stands for.
    /// </summary>
    public static class TnlParserConstants
    {
        /// <summary>
        /// Each constant is the numeric value of the ETnlOpId member it names, so token ids and
        /// operation ids can be compared directly.
        /// </summary>
        public const int
            Add = (int)ETnlOpId.add,
            BitwiseAnd = (int)ETnlOpId.bitwiseand,
            BitwiseNot = (int)ETnlOpId.bitwiseinv,
            BitwiseOr = (int)ETnlOpId.bitwiseor,
            BitwiseXor = (int)ETnlOpId.bitwisexor,
            Cast = (int)ETnlOpId.cast,
            CheckExistence = (int)ETnlOpId.checknullorempty,
            CompareEqualStr = (int)ETnlOpId.compwc,
            CompareGreaterThan = (int)ETnlOpId.compgt,
            CompareGreaterThanOrEqual = (int)ETnlOpId.compge,
            CompareLessThan = (int)ETnlOpId.complt,
            CompareLessThanOrEqual = (int)ETnlOpId.comple,
            CompareStrictEqual = (int)ETnlOpId.compeq,
            CompareStrictNotEqual = (int)ETnlOpId.compne,
            Concat = (int)ETnlOpId.concat,
            Dot = (int)ETnlOpId.dot,
            EvalToData = (int)ETnlOpId.eval,
            FineTune = (int)ETnlOpId.finetune,
            Fold = (int)ETnlOpId.fold,
            HashTag = (int)ETnlOpId.hash,
            ImmBool = (int)ETnlOpId.immbool,
            ImmNull = (int)ETnlOpId.immnull,
            ImmNumber = (int)ETnlOpId.immnumber,
            ImmStr = (int)ETnlOpId.immstr,
            ImpliedArgument = (int)ETnlOpId.implied,
            Keep = (int)ETnlOpId.keep,
            LabelApply = (int)ETnlOpId.labelApply,
            LabelLookup = (int)ETnlOpId.labelLookup,
            List = (int)ETnlOpId.list,
            Locator = (int)ETnlOpId.locator,
            LogicalAnd = (int)ETnlOpId.logicalAnd,
            LogicalOr = (int)ETnlOpId.logicalOr,
            MethodDeclaration = (int)ETnlOpId.methoddec,
            Multiply = (int)ETnlOpId.multiply,
            NavigatorAncestors = (int)ETnlOpId.ancestors,
            NavigatorChildren = (int)ETnlOpId.children,
            NavigatorCustomId = (int)ETnlOpId.customid,
            NavigatorDescription = (int)ETnlOpId.description,
            NavigatorElement = (int)ETnlOpId.element,
            NavigatorEnumValue = (int)ETnlOpId.enumvalue,
            NavigatorFlagsValue = (int)ETnlOpId.flagsvalue,
            NavigatorIndices = (int)ETnlOpId.indices,
            NavigatorMap = (int)ETnlOpId.map,
            NavigatorName = (int)ETnlOpId.name,
            NavigatorOffset = (int)ETnlOpId.offset,
            NavigatorParent = (int)ETnlOpId.parent,
            NavigatorPath = (int)ETnlOpId.path,
            NavigatorSubscript = (int)ETnlOpId.subscript,
            NavigatorSubscripts = (int)ETnlOpId.subscripts,
            NavigatorValEnums = (int)ETnlOpId.valenums,
            NavigatorValue = (int)ETnlOpId.value,
            NodeName = (int)ETnlOpId.node,
            Not = (int)ETnlOpId.not,
            Range = (int)ETnlOpId.range,
            Semicolon = (int)ETnlOpId.semicolon,
            ShiftLeft = (int)ETnlOpId.shiftleft,
            ShiftRight = (int)ETnlOpId.shiftright,
            Size = (int)ETnlOpId.size,
            Sizer = (int)ETnlOpId.sizer,
            Slicer = (int)ETnlOpId.slicer,
            Str = (int)ETnlOpId.str,
            Subtract = (int)ETnlOpId.subtract,
            Up = (int)ETnlOpId.up;
    }

    /// <summary>
    /// A node of the tree that the lexer builds from TNL text: an id, its text and its operands.
    /// </summary>
    public class TnlToken
    {
        private readonly List<TnlToken> _children;

        /// <summary>
        /// The children array is copied into a new list, so later changes to the array the caller
        /// passed do not reach the token. Arity is the number of children.
        /// </summary>
        public TnlToken(int id, string name, params TnlToken[] children)
        {
            Id = id;
            Name = name;
            _children = new List<TnlToken>(children);
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public int Arity { get { return _children.Count; } }

        public IEnumerable<TnlToken> Children { get { return _children; } }
    }

    public class TnlTokenNodeName : TnlToken
    {
        /// <summary>
        /// The lexer gives a node-name token either no children or one MethodDeclaration child, for
        /// a '{' body written right after the name.
        /// </summary>
        public TnlTokenNodeName(string name, TnlFindMatcherName matcher, ETnlDot dot, params TnlToken[] children)
            : base(TnlParserConstants.NodeName, name, children)
        {
            Matcher = matcher;
            Dot = dot;
        }

        public TnlFindMatcherName Matcher { get; private set; }

        public ETnlDot Dot { get; private set; }

        /// <summary>
        /// Subscripts given by an expression rather than an immediate index list; the lexer reads only
        /// immediate index lists, so it is false.
        /// </summary>
        public bool ExpectingSubscripts { get; private set; }
    }

    public class TnlTokenHash : TnlToken
    {
        /// <summary>
        /// Has no children; the name is the raw "#..." text.
        /// </summary>
        public TnlTokenHash(string name, TnlFindMatcherName tagMatcher)
            : base(TnlParserConstants.HashTag, name)
        {
            TagMatcher = tagMatcher;
        }

        public TnlFindMatcherName TagMatcher { get; private set; }
    }

    public class TnlTokenLocator : TnlToken
    {
        /// <summary>
        /// Children are stored match first, then subject.
        /// </summary>
        public TnlTokenLocator(string name, ETnlCompareOperators locatorOp, TnlToken match, TnlToken subject)
            : base(TnlParserConstants.Locator, name, match, subject)
        {
            LocatorOp = locatorOp;
        }

        public ETnlCompareOperators LocatorOp { get; private set; }
    }

    public class TnlTokenLabelApply : TnlToken
    {
        /// <summary>
        /// The name is the raw text including '=', for example "$x=" with label "x"; a bare "$="
        /// has label "$". The one child is the assigned primary.
        /// </summary>
        public TnlTokenLabelApply(string name, string label, TnlToken value)
            : base(TnlParserConstants.LabelApply, name, value)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }

    public class TnlTokenLabelLookup : TnlToken
    {
        /// <summary>
        /// The name keeps the '$' ("$x") and the label drops it ("x").
        /// </summary>
        public TnlTokenLabelLookup(string name, string label)
            : base(TnlParserConstants.LabelLookup, name)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }

    public class TnlTokenImmStr : TnlToken
    {
        /// <summary>
        /// The name is the quoted source text, and Str is the value from Utils.GetQuotedString.
        /// </summary>
        public TnlTokenImmStr(string name, string str)
            : base(TnlParserConstants.ImmStr, name)
        {
            Str = str;
        }

        public string Str { get; private set; }
    }

    public class TnlTokenImmNumber : TnlToken
    {
        /// <summary>
        /// The name is the number's source text, for example "0x1F", and Number is the value
        /// BitData parsed from it.
        /// </summary>
        public TnlTokenImmNumber(string name, BitData number)
            : base(TnlParserConstants.ImmNumber, name)
        {
            Number = number;
        }

        public BitData Number { get; private set; }
    }

    public class TnlTokenImmBool : TnlToken
    {
        /// <summary>
        /// The name is "^true" or "^false", and Value is true only for the first.
        /// </summary>
        public TnlTokenImmBool(string name, bool value)
            : base(TnlParserConstants.ImmBool, name)
        {
            Value = value;
        }

        public bool Value { get; private set; }
    }

    public class TnlTokenCast : TnlToken
    {
        /// <summary>
        /// The result type comes from the lexer's cast table, for example "^num" gives Number.
        /// </summary>
        public TnlTokenCast(string name, ETnlType resultType)
            : base(TnlParserConstants.Cast, name)
        {
            ResultType = resultType;
        }

        public ETnlType ResultType { get; private set; }
    }
}
