/*
 * Subtracts the right Number operand from the left. TnlOpBinary casts both children to Number and
 * folds immediate pairs. Evaluate pops two BitData values and returns the difference.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpSubtractNumber : TnlOpBinary
    {
        /// <summary>
        /// 
        /// </summary>
        public TnlOpSubtractNumber()
            : base(ETnlType.Number)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Number; }
        }

        /// <summary>
        /// Performs the binary Subtract operation;
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            // The right operand comes off the stack first, so the pop order preserves lOp - rOp. A
            // null or non-BitData operand gives null.
            BitData rOp = evaluator.Pop() as BitData;
            BitData lOp = evaluator.Pop() as BitData;
            if ((rOp == null) || (lOp == null))
            {
                return null;
            }

            return lOp - rOp;
        }
    }
}
