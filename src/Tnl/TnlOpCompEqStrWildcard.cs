/*
 * Tests two Str operands for a wildcard match, returning a Bool result type. The TnlOpBinary base
 * casts both children to Str and folds immediate pairs through Evaluate. Evaluate builds a
 * TnlFindMatcherName from the first string popped and returns its Match result against the second.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpCompEqStrWildcard : TnlOpBinary
    {
        /// <summary>
        /// 
        /// </summary>
        public TnlOpCompEqStrWildcard()
            :base(ETnlType.Str)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Bool; }
        }

        /// <summary>
        /// Returns <0, ==0, >0 if A<B, A==B, A>B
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
                // Unlike Evaluate, non-string input throws here instead of producing null.
                throw new TnlOpCompareBadTypesForCompareException("TnlOpCompareStr");
            }

            return string.Compare(lOp, rOp);
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            string lOp = evaluator.Pop() as string;
            string rOp = evaluator.Pop() as string;

            if((lOp == null) || (rOp == null))
            {
                // A missing or non-string operand gives null, which Compile folds to TnlOpImmNull.
                return null;
            }

            // Passed by reference to DetermineStringMatch, which may move it; it is not read
            // afterwards.
            int startPos = 0;

            TnlFindMatcherName match = TnlFindMatcherName.DetermineStringMatch(lOp, ref startPos);

            return match.Match(rOp);
        }
    }
}
