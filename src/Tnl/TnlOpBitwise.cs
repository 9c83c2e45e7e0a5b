/*
 * Applies bitwise And, Or or Xor to two Number operands, choosing the operation from the EType
 * passed to the constructor. The TnlOpBinary base casts both children to Number and folds
 * immediate pairs. Evaluate pops the right and then the left BitData and combines them with the
 * matching BitData operator.
 */
using System;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpBitwise : TnlOpBinary
    {
        /// <summary>
        /// 
        /// </summary>
        public enum EType
        {
            And,
            Or,
            Xor
        }

        /// <summary>
        /// Set once in the constructor; it selects the branch taken in Evaluate.
        /// </summary>
        private EType type;

        /// <summary>
        /// 
        /// </summary>
        public TnlOpBitwise(EType opType)
            : base( ETnlType.Number)
        {
            this.type = opType;
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Number; }
        }

        /// <summary>
        /// Performs the binary bitwise operation.
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            BitData rOp = evaluator.Pop() as BitData;
            BitData lOp = evaluator.Pop() as BitData;
            // A missing or non-BitData operand makes the result null rather than an error.
            if ((rOp == null) || (lOp == null))
            {
                return null;
            }

            switch (this.type)
            {
                case EType.And:
                    return lOp & rOp;
                case EType.Or:
                    return lOp | rOp;
                case EType.Xor:
                    return lOp ^ rOp;
                // Reached only when the field holds a value outside the three named members, for
                // example (EType)5.
                default:
                    throw new DataTreeTnlException("Internal Error in BitwiseOp Evaluate", new ArgumentOutOfRangeException());
            }
        }
    }
}
