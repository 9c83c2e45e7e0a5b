/*
 * Multiplies two Number operands. TnlOpBinary casts both children to Number and folds immediate
 * pairs. Evaluate pops two BitData values and returns their product.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpMultiplyNumber : TnlOpBinary
    {
        /// <summary>
        /// 
        /// </summary>
        public TnlOpMultiplyNumber()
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
        /// Performs the binary Multiply operation;
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            // Pops the right operand first because it was pushed last. A null or non-BitData value
            // gives null.
            BitData rOp = evaluator.Pop() as BitData;
            BitData lOp = evaluator.Pop() as BitData;
            if ((rOp == null) || (lOp == null))
            {
                return null;
            }

            return lOp * rOp;
        }
    }
}
