/*
 * Builds a list from the values of its compiled children, which the evaluator has already pushed.
 * At compile time it works out a single element type when all children agree, counting ranges as
 * numbers. CompileListToAllOneType can then wrap non-matching children in casts so the list
 * becomes homogeneous.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpList : TnlOperation
    {
        private List<TnlOperation> compiledChildOps;
        /// <summary>
        /// The shared element type, or Generic when the children differ. It stays at its default
        /// for an empty list.
        /// </summary>
        private ETnlType listType;

	    public override ETnlType ResultType
	    {
	        get { return ETnlType.List; }
	    }
		
		public override ETnlType ListResultType
		{
			get { return listType; }
		}

	    public override int Arity
	    {
	        // The arity equals the child count, so Evaluate pops exactly one value per element.
	        get { return (compiledChildOps == null) ? 0 : compiledChildOps.Count; }
	    }
	    
	    public override bool IsImmediate
	    {
	        get { return false; }
	    }
	    
	    public override TnlOperation GetChild(int i)
	    {
	        return compiledChildOps == null ? null : compiledChildOps[i];
	    }
		
		public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
		{
			compiledChildOps = compiledChildren;
			if (compiledChildOps == null)
				compiledChildOps = new List<TnlOperation>(0);
            else if (compiledChildOps.Count > 0)
            {
                ETnlType curr = compiledChildOps[0].ResultType;
                // Example: children typed Number, Range, Number give Number, while Number followed
                // by Str gives Generic.
                listType = (curr == ETnlType.Range) ? ETnlType.Number : curr;
                for (int i = 1; i < compiledChildOps.Count; i++)
                {
                    curr = compiledChildOps[i].ResultType;
                    curr = (curr == ETnlType.Range) ? ETnlType.Number : curr;
                    if (curr != listType)
                    {
                        listType = ETnlType.Generic;
                        break;
                    }
                }
            }
			return this;
		}

        public void CompileListToAllOneType(ETnlType type)
        {
            if (compiledChildOps == null)
                throw new DataTreeTnlException("List must be compiled before it can be converted to a homogenous list");

            if (compiledChildOps.Count > 0)
            {
                for (int i = 0; i < compiledChildOps.Count; i++)
                {
                    ETnlType curr = compiledChildOps[i].ResultType;
                    if (curr != type)
                    {
                        // Range children are left uncast when the target is Number, matching how
                        // Compile treats ranges.
                        if (!(curr == ETnlType.Range && type == ETnlType.Number))
                        {
                            TnlOpCast cast = TnlOpCast.CreateTnlOpCast(compiledChildOps[i], type);
                            compiledChildOps[i] = cast;
                        }
                    }
                }
                // For an empty list the element type is left unchanged.
                listType = type;
            }
        }
		
		public override object Evaluate(TnlEvaluator evaluator)
		{
			if (compiledChildOps == null)
				return null;

			List<object> result = new List<object>();
			for (int i = 0; i < this.Arity; i++)
				result.Insert(0, evaluator.Pop()); // reverse order because we're performing a 'stack pop'

			return result;
		}
	}
}
