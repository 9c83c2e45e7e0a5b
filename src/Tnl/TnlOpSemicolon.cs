/*
 * Sequences expressions. Every child has already been evaluated and pushed, so Evaluate keeps the
 * last value and removes the rest, and the result type is that of the last child.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;


namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpSemicolon : TnlOperation
    {
        private List<TnlOperation> compiledChildOps;
    
    	public override ETnlType ResultType
    	{
    	    // With no children the type is Generic, since there is no last child to follow.
    	    get { return (compiledChildOps == null || compiledChildOps.Count < 1) ? ETnlType.Generic : compiledChildOps[compiledChildOps.Count - 1].ResultType; }
    	}
    
    	public override int Arity
    	{
    	    get { return (compiledChildOps == null) ? 0 : compiledChildOps.Count; }
    	}

        public override TnlOperation GetChild(int i)
        {
            if (Arity > i && i >= 0)
                return compiledChildOps[i];
            else
                throw new TnlBadGetChildIndexException(this, i, Arity);
        }
		
		public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
		{
			compiledChildOps = compiledChildren;
			// Null children compile to the shared immediate null op instead of this op.
			if (compiledChildOps == null)
				return TnlOpImmNull.Singleton;
			return this;
		}
		
		public override object Evaluate(TnlEvaluator evaluator)
		{
			// we've already performed and pushed everything (evaluator did it)
			// take the last one, and pop the rest

			object ret = evaluator.Pop();
			// Example: three children leave three values; Pop takes the third, and RemoveTop(2)
			// drops the first two.
			evaluator.RemoveTop(compiledChildOps.Count - 1);
		    return ret;
		}
	}
}
