/*
 * Compiles "^up" away. Its sole child must be a method declaration whose body is a name find or a
 * predicate find. That find gets its Up flag set and replaces this op in the tree, so the search
 * runs toward ancestors. Anything else throws at compile time, and Evaluate always throws because
 * this op is never left in a compiled tree.
 */
using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpUp : TnlOperation
    {
        private ETnlType resultType = ETnlType.Generic;

        public override int Arity
        {
            get { return 0; }
        }

        public override ETnlType ResultType { get { return resultType; } }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren == null || compiledChildren.Count < 1)
                throw new DataTreeTnlException(new ArgumentException("children"));
            // Only a method declaration is accepted, because the find op has to be unwrapped from
            // its body.
            if (compiledChildren[0] is TnlOpMethodDeclaration)
            {
                TnlOpMethodDeclaration child = compiledChildren[0] as TnlOpMethodDeclaration;
                if (child != null)
                {
                    TnlOperation ch = child.GetChild(0);
                    if (ch != null)
                    {
                        if (ch is TnlOpFindName)
                        {
                            ((TnlOpFindName)ch).Up = true;
                            // The find op itself is returned, so both this op and the method
                            // wrapper drop out of the compiled tree.
                            return ch;
                        }
                        if (ch is TnlOpFindPredicate)
                        {
                            ((TnlOpFindPredicate)ch).Up = true;
                            return ch;
                        }
                    }
                }
            }
            // Other bodies, or a null body, cannot be turned into an upward search.
            throw new DataTreeTnlException("^up requires a simple node matching function");
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            throw new DataTreeTnlException("^up should have compield away, no evaluation possible");
        }
    }
}
