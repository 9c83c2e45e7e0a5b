/*
 * Shifts a Number left or right by a count taken from a second Number, with the direction fixed by
 * the constructor flag. TnlOpBinary casts both operands to Number and folds immediate pairs.
 * Evaluate shifts a new BitData built from the left operand.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpShiftNumber : TnlOpBinary
    {
        /// <summary>
        /// True selects ShiftLeft and false selects ShiftRight.
        /// </summary>
        private bool _shiftLeft;

        /// <summary>
        /// 
        /// </summary>
        public TnlOpShiftNumber(bool shiftLeft)
            : base(ETnlType.Number)
        {
            this._shiftLeft = shiftLeft;
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Number; }
        }

        /// <summary>
        /// Performs the binary Shift operation;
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

            BitData result = new BitData(lOp);
            if (this._shiftLeft)
            {
                // The count is rOp read as UInt32 and cast to int, and the range runs from bit 0
                // over lOp.BitSize bits. For example, a 4-bit lOp with rOp 2 calls ShiftLeft(0, 4,
                // 2).
                result.ShiftLeft(0, lOp.BitSize, (int)rOp.ToUInt32());
            }
            else
            {
                result.ShiftRight(0, lOp.BitSize, (int)rOp.ToUInt32());
            }

            return result;
        }
    }
}
