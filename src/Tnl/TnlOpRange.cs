using System;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// An infininite-sized list of numbers starting from a number to a greater number (inclusive for both
    /// ends).
    /// </summary>
    public class TnlOpRange : TnlOpBinary
    {
        public TnlOpRange()
            : base(ETnlType.Number)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Range; }
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ListResultType
        {
            get { return ETnlType.Number; }
        }

        /// <summary>
        /// Instantiates this Operation on TnlCompiler pending compile (once we
        /// have TnlCompiler implemented and can actually compile things, this should
        /// be called from that function).
        /// </summary>
        /// <param name="compiledChildren">optional children for this operation</param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren.Count < 2)
            {
                throw new DataTreeTnlException("Internal compilation error -- Binary Operators require 2 arguments");
            }

            this.children = compiledChildren.ToArray();

            //typecast to expcted type stored in this.arg if necessary
            for (int i = 0; i < 2; i++)
            {
                if (children[i].ResultType != ETnlType.Number)
                {
                    TnlOpCast tnlOpCast = TnlOpCast.CreateTnlOpCast(children[i], ETnlType.Number);
                    children[i] = tnlOpCast;
                }
            }

            if (children[0].IsImmediate && children[1].IsImmediate)
            {
                BitData rOp = children[0].Evaluate(null) as BitData;
                BitData lOp = children[1].Evaluate(null) as BitData;
                if ((rOp == null) || (lOp == null))
                {
                    return null;
                }

                //NOTE: 0 is valid -- 0-5 = 0,1,2,3,4,5, 0-2 = 2,1,0
                return new TnlOpImmRange(new TnlIndexRange { First = (int)lOp.ToUInt32(), Last = (int)rOp.ToUInt32() });
            }
            return this; //so we can continue to compile stack, etc.
        }

        /// <summary>
        /// Performs the binary Range operation.
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            BitData rOp = evaluator.Pop() as BitData;
            BitData lOp = evaluator.Pop() as BitData;
            if ((rOp == null) || (lOp == null))
            {
                return null;
            }

            return new TnlIndexRange { First = (int)rOp.ToUInt32(), Last = (int)lOp.ToUInt32() };
        }
    }
}
