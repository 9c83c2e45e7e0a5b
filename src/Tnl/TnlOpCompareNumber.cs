using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpCompareNumber : TnlOpCompare
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="opType"></param>
        public TnlOpCompareNumber(ETnlCompareOperators opType)
            : base(opType)
        {
        }

        /// <summary>
        /// Returns <0, ==0, >0 if A<B, A==B, A>B
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public override int Compare(object a, object b, TnlEvaluator evaluator)
        {
            return CompareNumbers(a, b);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int CompareNumbers(object a, object b)
        {
            BitData lOp = a as BitData;
            BitData rOp = b as BitData;

            if ((lOp == null) || (rOp == null))
            {
                //if either side cannot be converted to a number, throw
                throw new TnlOpCompareBadTypesForCompareException("TnlOpCompareNumber");
            }

            return lOp.ValueCompare(rOp);
        }
    }
}
