/*
 * Holds the matchers used by predicate finds and the op that carries a method body as a value. The
 * predicate matcher runs a predicate op on each visited node through its own evaluator. The
 * combined matcher first applies a name matcher and then, for subscripted nodes, tests the
 * predicate once per matching subscript. A method declaration evaluates to its body operation,
 * which fold, keep, the predicate find and ^up unwrap with GetChild(0) at compile time. Method
 * invocation throws from every member.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlFindMatcherPredicate : TnlFindMatcher
    {
        /// <summary>
        /// This evaluator is reused for every vertex; Init or the constructor must give it the
        /// predicate before EvaluateVertex runs.
        /// </summary>
        private TnlEvaluator _evaluator;
        private TnlOperation _predicateOp;

        public TnlFindMatcherPredicate(TnlEvaluator evaluator, TnlOperation predicateOp)
        {
            _evaluator = evaluator;
            _predicateOp = predicateOp;
            // With a null evaluator nothing is initialised here, and a later Init call supplies
            // one.
            if (_evaluator != null)
                _evaluator.Init(predicateOp, null, evaluator.varTable);
        }

		public override bool EvaluateVertex(TreeNav navigator, out IndexList matchingSubscripts)
		{
			matchingSubscripts = null;
        	// Resetting with the vertex makes it the node the predicate is evaluated against.
        	_evaluator.Reset(navigator);
            // silly to evaluate to an object that we cast immediately back to bool
			return _evaluator.Evaluate().AsBool == true;
		}

        public override void Init(TnlEvaluator evaluator, TnlOperation op)
        {
            _evaluator = evaluator;
            // A null op keeps the current predicate, so Init can switch only the evaluator.
            if(op != null)
                _predicateOp = op;
            _evaluator.Init(_predicateOp, null, evaluator.varTable);
        }
    }
    public class TnlFindMatcherPredicateAndName : TnlFindMatcherPredicate
    {
        private TnlFindMatcherName nameMatcher;

        public TnlFindMatcherPredicateAndName(TnlEvaluator evaluator, TnlOperation op, TnlFindMatcherName findNameMatcher)
            : base(evaluator, op)
        {
            nameMatcher = findNameMatcher;
        }

        public override bool EvaluateVertex(TreeNav navigator, out IndexList matchingSubscripts)
        {
			bool b = false;
            // The name is checked first, so a node whose name does not match never runs the
            // predicate.
            if (nameMatcher.EvaluateVertex(navigator, out matchingSubscripts))
            {
                if (navigator.Subscripts != null)
                {
                    // If the name matcher returned no subscript filter, every subscript of the
                    // node is tried.
                    if (matchingSubscripts == null)
                        matchingSubscripts = navigator.Subscripts;
                    // we know that matching subscripts is not null
                    TreeNav nClone = navigator.CloneNav();
                    IndexList predMatchingSubscripts = new IndexListStandard();
					IndexList matchingAndPredSubscripts;
                    foreach (int i in matchingSubscripts)
                    {
                        // Example: subscripts [0,1,2] where the predicate holds at 0 and 2 give
                        // [0,2] and true; if it holds at none, the result is an empty list and
                        // false.
                        nClone.CurrentSubscript = i;
						if (base.EvaluateVertex(nClone, out matchingAndPredSubscripts))
						{
							predMatchingSubscripts.AppendIndex(i);
						}
                    }
					b = predMatchingSubscripts.Count > 0;
					matchingSubscripts = predMatchingSubscripts;
                }
                else
                {
                    // A node without subscripts is decided by the predicate alone.
                    b = base.EvaluateVertex(navigator, out matchingSubscripts);
                }

            }
			return b;
        }
    }
    
    /// <summary>
    /// Op code for method declaration.  Evaluates to it's sole child node.
    /// </summary>
    public class TnlOpMethodDeclaration : TnlOperation
    {
        protected TnlOperation body;

        public override int Arity
        {
            // GetChild(0) still returns the body, but the arity is 0 so that the body is not
            // evaluated as an operand; Evaluate hands back the operation itself.
            get { return 0; }
        }

        public override TnlOperation GetChild(int i)
        {
            if (i != 0)
                throw new IndexOutOfRangeException("TnlOpMethodDeclaration, i was" + i.ToString());
            return body;
        }

        public override ETnlType ResultType { get { return ETnlType.Method; } }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren.Count != 1)
                throw new DataTreeTnlException ("MethocDec compiled children count = " + compiledChildren.Count +
                                                ", instead of 1.  I don't understand this well enough yet.");
            body = compiledChildren[0]; 
            return this; 
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // The value is the body operation, not its result; fold and keep run it later with
            // their own evaluators.
            return body;
        }

        public override string ToString()
        {
            if (body != null)
                return body.__repr__();
            else
                return "^null";
        }
    }

    public class TnlOpMethodInvocation : TnlOperation
    {
        public override int Arity
        {
            get { throw new DataTreeTnlException(new NotImplementedException()); }
        }

        public override ETnlType ResultType { get { return ETnlType.Generic; } }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            throw new DataTreeTnlException(new NotImplementedException());
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            throw new DataTreeTnlException(new NotImplementedException());
        }
    }
}
