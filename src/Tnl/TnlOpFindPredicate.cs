/*
 * Finds nodes that match both a name and a predicate expression, starting at the dot-stack node
 * and searching downward or upward. A method declaration child supplies its body as the predicate
 * directly. Any other child is cast to a string: if that child is immediate, it is evaluated and
 * compiled into an operation tree during Compile; otherwise the string is popped and compiled on
 * each evaluation. The matcher checks the name first and then runs the predicate, using a separate
 * evaluator that shares the caller's variable table. Only arity 1 compiles, and a subscripts
 * operand throws.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpFindPredicate : TnlOperation
    {
        #region Private vars
        protected TnlFindMatcher matcher;
        protected ETnlDot dot;
        protected ETnlType resultType;
        protected TnlOperation predicateOp;
        /// <summary>
        /// True when the predicate string is known only at evaluation time. Dive then schedules the
        /// string-producing op, and Evaluate pops its result.
        /// </summary>
        protected bool dependentPredicateOp = false;
        protected TnlOperation subscriptsOp;
        protected bool dependentSubscriptsOp = false;
        /// <summary>
        /// Taken from the token: 1 means a predicate only, and 2 means subscripts followed by the
        /// predicate.
        /// </summary>
        protected int arity;
        #endregion

        internal bool Up = false;

        /// <summary>
        /// Used for the compile-time evaluation of an immediate string, and replaced by a fresh
        /// evaluator on every Evaluate call.
        /// </summary>
        private TnlEvaluator predicateEvaluator;

        #region Constructors
        public TnlOpFindPredicate(TnlTokenNodeName token)
        {
            if (token == null) throw new DataTreeTnlException(new Exception("Internal Lexing Error: token is not a TnlTokenNodeName."));
            // Wraps the token's name matcher; its evaluator and predicate stay null until Evaluate
            // calls Init.
            matcher = new TnlFindMatcherPredicateAndName(null, null, token.Matcher);
            dot = token.Dot;
            resultType = (token.Matcher.IsList || dot != ETnlDot.None) ? ETnlType.List : ETnlType.Node;
            arity = token.Arity;
        }
        #endregion

        #region TnlOperation virtual stuff

        public override ETnlType ResultType { get { return resultType; } }

        public override ETnlType ListResultType { get { return ETnlType.Node; } }

        /// <summary>
        /// The result depends on the tree position, so this op is never folded at compile time.
        /// </summary>
        public override bool IsImmediate { get { return false; } }

        public override int Arity { get { return arity; } }

        public override TnlOperation GetChild(int i)
        {
            // With arity 2 the child order is subscripts at index 0 and the predicate at index 1.
            if (Arity == 1 && i == 0)
                return predicateOp;
            else if (Arity == 2)
            {
                if (i == 0)
                    return subscriptsOp;
                else if (i == 1)
                    return predicateOp;
            }
            throw new TnlBadGetChildIndexException(this, i, arity);
        }

        /// <summary>
        /// A compiled predicate tree is run by the matcher, not by the outer evaluator, so with
        /// arity 1 the predicate op is added to the op list only when it is dependent and leaves a
        /// string for Evaluate to pop. This op is added last so that its operand is computed first.
        /// </summary>
        internal override void Dive(List<TnlOperation> list)
        {
            if (Arity == 1)
            {
                if (dependentPredicateOp)
                    predicateOp.Dive(list);
            }
            else
            {
                subscriptsOp.Dive(list);
                predicateOp.Dive(list);
            }
            list.Add(this);
        }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren == null || compiledChildren.Count < 1)
                throw new DataTreeTnlException(new ArgumentException("children"));

            if (Arity == 1)
            {
                // A method declaration's body is already an operation tree, so it becomes the
                // predicate as is and dependentPredicateOp stays false.
                if (compiledChildren[0].ResultType == ETnlType.Method)
                    predicateOp = compiledChildren[0].GetChild(0);
                else
                {
                    predicateOp = compiledChildren[0];

                    if (predicateOp.ResultType != ETnlType.Str)
                    {
                        // Wrapping the child in a cast to Str lets its value be read as a
                        // predicate string.
                        TnlOpCast cast = TnlOpCast.CreateTnlOpCast(predicateOp, ETnlType.Str);
                        predicateOp = cast;
                    }

                    if (predicateOp.IsImmediate)  // no dependence
                    {
                        if (predicateEvaluator == null)
                            predicateEvaluator = new TnlEvaluator(); // empty
                        predicateEvaluator.Init(predicateOp, null, null);
                        string str = predicateEvaluator.EvaluateToObj() as string; // It's evil immediate cool
                        // The string-producing op is replaced by the compiled predicate, so
                        // nothing for it remains in the op list.
                        predicateOp = CompilePredicate(str);
                    }
                    else  // must compile the string at evaluation time
                    {
                        dependentPredicateOp = true;
                    }
                }

            }
            else
                throw new DataTreeTnlException (new NotSupportedException("haven't implemented the subscripts operand piece of the TnlOpFindPredicate"));

            return this;
        }

        /// <summary>
        /// lex and compile a TNL 'predicate' that comes from the OpEval or TnlPredicates
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        private TnlOperation CompilePredicate(string predicate)
        {
            TnlLexer l = new TnlLexer();
            TnlToken tok = l.Lex(predicate);
            TnlCompiler compiler = new TnlCompiler();
            return compiler.Compile(tok);
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            TreeNav nav = evaluator.DotStackTop as TreeNav;
            // Each call gets its own predicate evaluator, with no op or node but the caller's
            // variable table.
            predicateEvaluator = new TnlEvaluator(null, null, evaluator.varTable);
            if (dependentPredicateOp) // must compile
            {
                string str = evaluator.Pop() as string;
                if (nav == null || str == null)
                    return null;
                // The predicate is recompiled on every call and overwrites the field, so the
                // latest string wins.
                predicateOp = CompilePredicate(str);
            }

            if (dependentSubscriptsOp)
                throw new DataTreeTnlException (new NotSupportedException("no fancy dependent Subscripts yet (in Evaluator)"));

            // Init gives the matcher this call's evaluator and the current predicate, replacing
            // those from any earlier call.
            if (matcher == null)
                matcher = new TnlFindMatcherPredicate(predicateEvaluator, predicateOp);
            else
                matcher.Init(predicateEvaluator, predicateOp);

            List<TreeNav> results = null;
            // These flags are built the same way as in TnlOpFindName, so dot flags mean the same
            // for both kinds of find.
            ETnlFindFlags flags = ETnlFindFlags.Partial;
            if (resultType != ETnlType.List)
                flags |= ETnlFindFlags.SingleNode;
            if ((dot & ETnlDot.ZFlagShallow) != 0)
                flags |= ETnlFindFlags.Shallow;
            if ((dot & ETnlDot.ZFlagAllSubscripts) != 0)
                flags |= ETnlFindFlags.AllSubscripts;

            bool found = Up
                       ? TnlFindLib.TryFindUp(nav, matcher, flags, ref results)
                       : TnlFindLib.TryFind(nav, matcher, flags, ref results);
            // As with name finds, a miss gives an empty list for List results and null for Node
            // results.
            if (found)
                return (ResultType == ETnlType.List) ? (object)results : (object)results[0];
            else
                return (ResultType == ETnlType.List) ? (object)new List<TreeNav>(0) : (object)null;
        }
        #endregion
	}
}
