/*
 * Turns a parsed TNL token tree into a tree of TnlOperation objects. Compile seeds a stack of
 * implied-argument operations with the entry node. It then walks the tokens depth first, compiling
 * every child before its parent and creating one operation per token id. Each new operation
 * receives its compiled children and the compiler itself through its own Compile method, and the
 * operation that call returns is used in place of the one just built. While the right side of a
 * dot token is compiled, the left side's operation sits on top of the stack and is exposed through
 * CurrentImpliedArgument. The static helpers treat an operation list as a stack whose top is its
 * last element, and render operations as text.
 */
using System.Text;

namespace Intel.DAL.Common.DataTree.Tnl
{
    using System.Collections.Generic;
    using System;

    public class TnlCompiler
    {
        /// <summary>
        /// Drops the last count entries, which are the top of a list used as a stack; RemoveRange
        /// throws if count exceeds the list's size. For example, 5 entries and count 2 leaves
        /// entries 0 to 2.
        /// </summary>
        static internal void CompiledOpsRemoveFromTop(List<TnlOperation> list, int count)
        {
            list.RemoveRange(list.Count - count, count);
        }

        /// <summary>
        /// Reads without removing: a gets the entry second from the top and b the top, so for [x,
        /// y, z] a is y and b is z; the list needs at least two entries.
        /// </summary>
        static internal void CompiledOpsGetTop2(List<TnlOperation> list, out TnlOperation a, out TnlOperation b)
        {
            int i = list.Count;
            a = list[i - 2];
            b = list[i - 1];          
        }

        /// <summary>
        /// Renders one operation through its StringBuilder overload into a new builder and returns
        /// the text.
        /// </summary>
        public static string CompiledOpsToString(TnlOperation op)
        {
            StringBuilder builder = new StringBuilder();
            op.ToString(builder, 0, Int32.MaxValue);
            return builder.ToString();
        }

        /// <summary>
        /// Appends one line per operation, using each operation's parameterless ToString.
        /// </summary>
        public static void CompiledOpsToString(IEnumerable<TnlOperation> ops, StringBuilder sb, string indent)
        {
            foreach (TnlOperation op in ops)
            {
                sb.AppendLine(op.ToString());
            }
        }

        /// <summary>
        /// The left-side operation of the innermost dot whose right side is being compiled, or the
        /// entry node that Compile places at index 0 when no dot is open; it is only meaningful
        /// while Compile is running.
        /// </summary>
        internal TnlOperation CurrentImpliedArgument
        {
            get
            {
                return dotStack[dotStack.Count - 1];                
            }
        }

        /// <summary>
        /// The dot stack is reused between calls and cleared first, so one compiler can compile
        /// several trees in turn but not at the same time; the root of the compiled tree is stored
        /// and also returned. A null root throws a wrapped ArgumentNullException.
        /// </summary>
        public TnlOperation Compile(TnlToken rootToken)
        {
            if (rootToken == null)
                throw new DataTreeTnlException(new ArgumentNullException("rootToken"));

            // the dot stack always has an entry node at the 0 position
            if (dotStack == null)
                dotStack = new List<TnlOperation>();
            else
                dotStack.Clear();
            dotStack.Add(TnlOpImpliedArgument.EntryNode);

            operationTreeRoot = RecurseCompileToken(rootToken);

            return operationTreeRoot;
        }

        /// <summary>
        /// Root of the most recently compiled tree; only Compile writes it.
        /// </summary>
        TnlOperation operationTreeRoot;
        /// <summary>
        /// Left-hand operations of the dot tokens currently being compiled, innermost last; index 0
        /// holds the entry node for the whole of a Compile call.
        /// </summary>
        List<TnlOperation> dotStack;

        // creates a subset of the operation tree from the given token and returns the top op
        private TnlOperation RecurseCompileToken(TnlToken token)
        {
            if (token == null)
                throw new DataTreeTnlException(new ArgumentNullException("token"));

            // Stays null for tokens with no children, so leaf operations receive null rather than
            // an empty list in their Compile call.
            List<TnlOperation> evaluatedChildren = null;

            // Children compile first (post-order), so each child's operation has already passed
            // through its own Compile before the parent's operation is built.
            if (token.Arity > 0)
            {
                evaluatedChildren = new List<TnlOperation>(token.Arity);                

                // A dot reads only its first two children. The left one is compiled and pushed
                // onto the dot stack before the right one is compiled, so operations inside the
                // right side see it as CurrentImpliedArgument. For a.b, the op for a is on top
                // while b compiles, with the entry node beneath it.
                if (token.Id == TnlParserConstants.Dot)
                {
                    IEnumerator<TnlToken> childEnum = token.Children.GetEnumerator();
                    childEnum.MoveNext();
                    TnlToken childA = childEnum.Current;  
                                       
                    TnlOperation op = RecurseCompileToken(childA);

                    dotStack.Add(op);

                    childEnum.MoveNext();
                    TnlToken childB = childEnum.Current;
                    TnlOperation childBOp = RecurseCompileToken(childB);
                    // Both children are added only after the right side has compiled, but still in
                    // left-then-right order.
                    evaluatedChildren.Add(op);
                    evaluatedChildren.Add(childBOp);                    
                }
                else
                {
                    // Other tokens compile their children in enumeration order, and that order
                    // becomes the order of evaluatedChildren.
                    foreach (TnlToken childToken in token.Children)
                    {
                        TnlOperation op = RecurseCompileToken(childToken);

                        evaluatedChildren.Add(op);
                    }
                }
            }

            TnlOperation result = null;

            // Maps the token id to a new operation that has not yet been compiled; token kinds
            // that carry data (cast type, literals, labels, locator, tag matcher) are downcast to
            // their token subclass to read it.
            switch (token.Id)
            {
                case TnlParserConstants.NavigatorValue:
                    result = new TnlOpNavigatorValue();
                    break;
                case TnlParserConstants.NavigatorName:
                    result = new TnlOpNavigatorName();
                    break;
                case TnlParserConstants.NavigatorCustomId:
                    result = new TnlOpNavigatorCustomId();
                    break;
                case TnlParserConstants.NavigatorDescription:
                    result = new TnlOpNavigatorDescription();
                    break;
                case TnlParserConstants.NavigatorElement:
                    result = new TnlOpNavigatorElement();
                    break;
                case TnlParserConstants.NavigatorEnumValue:
                    result = new TnlOpNavigatorEnumValue();
                    break;
                case TnlParserConstants.NavigatorFlagsValue:
                    result = new TnlOpNavigatorFlagsValue();
                    break;
                case TnlParserConstants.NavigatorIndices:
                    result = new TnlOpNavigatorIndices();
                    break;
                case TnlParserConstants.NavigatorSubscript:
                    result = new TnlOpNavigatorSubscript();
                    break;
                case TnlParserConstants.NavigatorSubscripts:
                    result = new TnlOpNavigatorSubscripts();
                    break;
                case TnlParserConstants.NavigatorMap:
                    result = new TnlOpNavigatorMap();
                    break;
                case TnlParserConstants.NavigatorPath:
                    result = new TnlOpNavigatorPath();
                    break;
                case TnlParserConstants.Add:
                    result = new TnlOpAddNumber();
                    break;
                case TnlParserConstants.BitwiseAnd:
                    result = new TnlOpBitwise(TnlOpBitwise.EType.And);
                    break;
                case TnlParserConstants.BitwiseNot:
                    result = new TnlOpBitwiseInv();
                    break;
                case TnlParserConstants.BitwiseOr:
                    result = new TnlOpBitwise(TnlOpBitwise.EType.Or);
                    break;
                case TnlParserConstants.BitwiseXor:
                    result = new TnlOpBitwise(TnlOpBitwise.EType.Xor);
                    break;
                case TnlParserConstants.Cast:
                    result = new TnlOpCast((token as TnlTokenCast).ResultType);                    
                    break;
                case TnlParserConstants.CheckExistence:
                    result = new TnlOpNotNullCheckAndNotEmptyListCheck();
                    break;
                case TnlParserConstants.CompareStrictEqual:
                case TnlParserConstants.CompareStrictNotEqual:
                case TnlParserConstants.CompareGreaterThanOrEqual:
                case TnlParserConstants.CompareGreaterThan:
                case TnlParserConstants.CompareLessThan:
                case TnlParserConstants.CompareLessThanOrEqual:
                    // Comparisons come from a factory that already sees the compiled children; the
                    // parser constant is cast straight to ETnlCompareOperators, so the two must
                    // share numeric values for these six comparisons.
                    result = TnlOpCompare.GetOperation((ETnlCompareOperators)token.Id, evaluatedChildren); 
                    break;
                case TnlParserConstants.CompareEqualStr:
                    result = new TnlOpCompEqStrWildcard();
                    break;
                case TnlParserConstants.Concat:
                    result = new TnlOpConcat();
                    break;
                case TnlParserConstants.Dot:
                    result = new TnlOpDotInFix();
                    break;
                case TnlParserConstants.EvalToData:
                    result = new TnlOpEval();
                    break;
                case TnlParserConstants.Fold:
                    result = new TnlOpFold();
                    break;
                case TnlParserConstants.FineTune:
                    result = new TnlOpFineTune();
                    break;
                case TnlParserConstants.HashTag:
                    TnlTokenHash hashToken = token as TnlTokenHash;
                    // Only the node-tag form of # compiles; a hash token without a tag matcher
                    // stops compilation with an exception.
                    if (hashToken.TagMatcher != null)
                    {
                         result = new TnlOpHashNodeTags(hashToken.TagMatcher);
                    }
                    else
                    {
                         throw new DataTreeTnlException("The '#' operator is only supported on nodes to get tags in this version.");
                    }
                     break;
                case TnlParserConstants.ImmBool:
                    result = new TnlOpImmBool((token as TnlTokenImmBool).Value);
                    break;
                case TnlParserConstants.ImmNull:
                    // The null literal reuses one shared instance instead of creating a new object
                    // per token.
                    result = TnlOpImmNull.Singleton;
                    break;
                case TnlParserConstants.ImmNumber:
                    result = new TnlOpImmNumber((token as TnlTokenImmNumber).Number);
                    break;
                case TnlParserConstants.ImmStr:
                    result = new TnlOpImmStr((token as TnlTokenImmStr).Str);
                    break;
                case TnlParserConstants.ImpliedArgument:
                    result = new TnlOpImpliedArgument();
                    break;
                case TnlParserConstants.Keep:
                    result = new TnlOpKeep();
                    break;
                case TnlParserConstants.LabelApply:
                    result = new TnlOpLabelApply((token as TnlTokenLabelApply).Label);
                    break;
                case TnlParserConstants.LabelLookup:
                    result = new TnlOpLabelLookup((token as TnlTokenLabelLookup).Label);
                    break;
                case TnlParserConstants.List:
                    result = new TnlOpList();
                    break;
                case TnlParserConstants.Locator:
                    result = new TnlOpLocator((token as TnlTokenLocator).LocatorOp);
                    break;
                case TnlParserConstants.LogicalAnd:
                    result = new TnlOpLogical(true);
                    break;
                case TnlParserConstants.LogicalOr:
                    result = new TnlOpLogical(false);
                    break;
                case TnlParserConstants.MethodDeclaration:
                    result = new TnlOpMethodDeclaration();
                    break;
                case TnlParserConstants.Multiply:
                    result = new TnlOpMultiplyNumber();
                    break;
                case TnlParserConstants.NodeName:
                    TnlTokenNodeName nodeToken = token as TnlTokenNodeName;
                    // A node name with no children becomes a plain name lookup. With children it
                    // becomes a predicate find, except that names still expecting subscripts are
                    // rejected here.
                    if (token.Arity == 0)
                    {
                        result = new TnlOpFindName(nodeToken);
                    }
                    else
                    {
                        if (nodeToken.ExpectingSubscripts)
                            throw new DataTreeTnlException("Not supporting non-immediate subscripts just yet");
                            
                        result = new TnlOpFindPredicate(token as TnlTokenNodeName);
                    }
                    break;
                case TnlParserConstants.Not:
                    result = new TnlOpLogicalNot();
                    break;
                case TnlParserConstants.NavigatorOffset:
                    result = new TnlOpNavigatorOffset();
                    break;
                case TnlParserConstants.NavigatorParent:
                    result = new TnlOpNavigatorParent();
                    break;
                case TnlParserConstants.Range:
                    result = new TnlOpRange();
                    break;
                case TnlParserConstants.Semicolon:
                    result = new TnlOpSemicolon();
                    break;
                case TnlParserConstants.ShiftLeft:
                    result = new TnlOpShiftNumber(true);
                    break;
                case TnlParserConstants.ShiftRight:
                    result = new TnlOpShiftNumber(false);
                    break;
                case TnlParserConstants.Size:
                    result = new TnlOpNavigatorSize();
                    break;
                case TnlParserConstants.NavigatorChildren:
                    result = new TnlOpNavigatorChildren();
                    break;
                case TnlParserConstants.NavigatorAncestors:
                    result = new TnlOpNavigatorAncestors();
                    break;
                case TnlParserConstants.Sizer:
                    result = new TnlOpSizer();
                    break;
                case TnlParserConstants.Slicer:
                    result = new TnlOpSlicer();
                    break;
                case TnlParserConstants.Str:
                    result = new TnlOpStr();
                    break;
                case TnlParserConstants.Subtract:
                    result = new TnlOpSubtractNumber();
                    break;
                case TnlParserConstants.Up:
                    result = new TnlOpUp();
                    break;
                case TnlParserConstants.NavigatorValEnums:
                    result = new TnlOpNavigatorValEnums();
                    break;
                default:
                    // Any token id not listed above ends compilation with an exception that names
                    // the token.
                    throw new DataTreeTnlException("Unsupported TNL token encountered: " + token.Name);
            }

            // The operation's own Compile decides what goes into the tree and may return a
            // different operation from the one built above; a null from the switch is passed
            // through as null without compiling.
            TnlOperation actual = result != null ? result.Compile(evaluatedChildren, this) : null;

            // Popped only after the dot operation has compiled, so TnlOpDotInFix.Compile still
            // sees its left side as CurrentImpliedArgument; popping here keeps the stack balanced
            // for sibling and parent tokens.
            if (token.Id == TnlParserConstants.Dot)
            {
                dotStack.RemoveAt(dotStack.Count - 1);
            }

            return actual;
        }
    }
}
