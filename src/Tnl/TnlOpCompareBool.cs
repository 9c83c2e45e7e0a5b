namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpCompareBool : TnlOpCompare
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="opType"></param>
        public TnlOpCompareBool(ETnlCompareOperators opType)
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
            return CompareBools(a, b);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int CompareBools(object a, object b)
        {
            bool? lOp = a as bool?;
            bool? rOp = b as bool?;

            if ((lOp == null) || (rOp == null))
            {
                throw new TnlOpCompareBadTypesForCompareException("TnlOpCompareBool");
            }

            if (lOp.Value != rOp.Value)
            {
                return 1;
            }

            //for boolean, operators (>, <, >=, <=) are invalid so checks other than
            //equals are still guaranteed to be invalid.  Therefore, either they are
            //equal or not equal, the check won't even have to take place unless we
            //completely rewrite compare to separate each check...
            return 0;
        }
    }
}
