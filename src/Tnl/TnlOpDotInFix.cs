using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpDotInFix : TnlOpBinary
    {
        public TnlOpDotInFix()
            : base(ETnlType.Generic)
        {
        }

        #region TnlOperation virtual stuff

        public override ETnlType ResultType { get { return operandType; } }

        public override ETnlType ListResultType { get { return children[1].ListResultType; } }

        ETrinary iterateOverChildA;
        int childBOpCount; // how many ops constitute c_b, so we can skip them

        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            children[0] = compiledChildren[0];
            children[1] = compiledChildren[1];

            #region Determine how to loop and how to know when to stop

            if (children[0].ResultType == ETnlType.Generic)
            {
                iterateOverChildA = ETrinary.Unknown;
                operandType = ETnlType.Generic; // Must check at Eval time 
            }
            else if (children[0].ResultType == ETnlType.List || children[0].ResultType == ETnlType.Range)
            {
                iterateOverChildA = ETrinary.True;
                operandType = ETnlType.List;
            }
            else
            {
                iterateOverChildA = ETrinary.False;
                operandType = children[1].ResultType;
            }

            #endregion

            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            return evaluator.EvaluateDot(iterateOverChildA, childBOpCount);
        }

        /// <summary>
        /// We don't have to dive at all, except that we need to know how many from the top of the list the 2nd operand is.
        /// </summary>
        /// <param name="list"></param>
        internal override void Dive(List<TnlOperation> list)
        {
            this.GetChild(0).Dive(list);
            list.Add(this);
            int originalCount = list.Count;
            this.GetChild(1).Dive(list);
            childBOpCount = list.Count - originalCount;
        }

        #endregion
    }
}
