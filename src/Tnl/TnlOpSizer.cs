/*
 * Binary operator that pops two numbers, builds a BitData from the left one, then writes the right
 * number into it at offset 0.
 */
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpSizer : TnlOpBinary
    {

        public TnlOpSizer()
            : base(ETnlType.Number)
        {
        }

        public override ETnlType ResultType
        {
            get
            {
                return ETnlType.Number;
            }
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // Right is popped first because it was pushed last. If either value is not a BitData,
            // the result is null.
            BitData rightSizer = evaluator.Pop() as BitData;
            BitData leftSizer = evaluator.Pop() as BitData;
            if ((rightSizer == null) || (leftSizer == null))
            {
                return null;
            }
            // The left value is read as a uint and passed to the BitData constructor as an int;
            // the right value is written through the DataStore view.
            BitData result = new BitData((int)leftSizer.ToUInt32());
            ((DataStore)result).Write(rightSizer, 0);
            return result;
        }
    }
}
