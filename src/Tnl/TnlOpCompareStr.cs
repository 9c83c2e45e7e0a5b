namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpCompareStr : TnlOpCompare
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="opType"></param>
        public TnlOpCompareStr(ETnlCompareOperators opType)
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
            return CompareStrs(a, b);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int CompareStrs(object a, object b)
        {
            string lOp = a as string;
            string rOp = b as string;

            if ((lOp == null) || (rOp == null))
            {
                throw new TnlOpCompareBadTypesForCompareException("TnlOpCompareStr");
            }

            return string.Compare(lOp, rOp);
        }
    }
}
