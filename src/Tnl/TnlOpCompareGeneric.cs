using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Used by TNL token parser to evaluate expressions in the LHS of the ==
    /// boolean expressions to CType values, and cast RHS to CType.
    /// </summary>
    public class TnlOpCompareGeneric : TnlOpCompare
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="opType"></param>
        public TnlOpCompareGeneric(ETnlCompareOperators opType)
            : base(opType)
        {
        }

        /// <summary>
        /// Determines how to evaluate the comparison of A == B dynamically based on the detected
        /// type of A.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public override int Compare(object a, object b, TnlEvaluator evaluator)
        {
            //OK, now casting to proper type has been set up for us in the base operator.  EType tells us which cast we need
            //and TnlOpCast does the work.
            return CompareGeneric(a, b, evaluator);
        }

        /// <summary>
        /// Compares a and b after casting b to the detected type of a.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public static int CompareGeneric(object a, object b, TnlEvaluator evaluator)
        {
            ETnlType type = TnlEvaluator.DetectTnlType(a);
            ETnlType typeB = TnlEvaluator.DetectTnlType(b);

            switch (type)
            {
                case ETnlType.Bool:
                    if (typeB != type)
                        b = TnlOpCast.CastNow(b, type, evaluator);
                    return TnlOpCompareBool.CompareBools(a, b);
                case ETnlType.Number:
                    if (typeB != type)
                        b = TnlOpCast.CastNow(b, type, evaluator);
                    return TnlOpCompareNumber.CompareNumbers(a, b);
                case ETnlType.Str:
                    if (typeB != type)
                        b = TnlOpCast.CastNow(b, type, evaluator);
                    return TnlOpCompareStr.CompareStrs(a, b);
                case ETnlType.Null:
                case ETnlType.Node:
                case ETnlType.Obj:
                case ETnlType.List:
                case ETnlType.Range:
                case ETnlType.Method:
                case ETnlType.Generic:
                    throw new DataTreeTnlException(new NotImplementedException("Cannot compare operands of type " + 
                        type.ToString() + " in this version."));
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException());
            }
        }
    }
}
