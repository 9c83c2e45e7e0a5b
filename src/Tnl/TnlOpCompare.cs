using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Compares two types of things using conditional operators like ==, <, >.  The comparison can either result in 
    /// true, false, or null.  The general rules of the comparison are:
    /// *Lefthand side (LHS) and righthand side (RHS) of the compare operator must resolve to the same type before
    ///  the comparison takes place.  For example, "xyz[2] == xyz[5].str" is valid because both sides resolve to 
    ///  TnlTypeRegister w/ string literal.  In this example: "Z[0].num < 5", LHS resolves to Num, which is the 
    ///  typed result of TnlOpReg w/ "num" appended.  Because the only literal attached to the register object is
    ///  "num", the result type when passed to the register will be a number.  The RHS literal will be cast to 5.0
    ///  as a number before the operation Z[0].num < 5.0 executes.  This type-safety logic allows us to both guard
    ///  against undefined behavior and good resolution behavior using the Register-based TnlOperation.
    /// * Evaluate(TreeNav) function called with null root TreeNav returns null, since CompareOp is a terminal node
    ///   and no further operations have been performed on the TreeNav (the non-CasedType TreeNavs listed here).
    ///   Evaluate(TnlIdent) function called with context of TreeNav root pointing to a single node may resolve
    ///   to null or true/false, based on the contents of the underlying data model.  Of course, if the underlying
    ///   data model is unavailable or inaccessible in some fashion, the compare operation will also resolve to null
    ///   regardless of TnlIdent's underlying type.
    /// * If either LHS or RHS evaluates to null, the result is null.  The result is also null if LHS compareop RHS
    ///   returns false for a Boolean type.  Because we may not want to multiple casts, null checks do not occur until
    ///   the typed TnlOpCompare returns a non-null result.  This guarantees exactly one cast/eval per number.
    /// </summary>
    public abstract class TnlOpCompare : TnlOperation
    {
        /// <summary>
        /// Returns -1, 0, 1 if a < b, a == b, a > b respectively.  Overridden by concrete implementation
        /// because a, b will be different types (Numbers, Strings, Booleans).
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public abstract int Compare(object a, object b, TnlEvaluator evaluator);

        /// <summary>
        /// Instantiates a TnlOpComparison with a given operator.
        /// </summary>
        /// <param name="op"></param>
        public TnlOpCompare(ETnlCompareOperators op)
        {
            this.compareOp = op;
        }

        /// <summary>
        /// The comparison operator
        /// </summary>
        protected ETnlCompareOperators compareOp;
        protected TnlOperation operandA; //left-hand side (lhs)
        protected TnlOperation operandB; //right-hand side (rhs)

        /// <summary>
        /// 
        /// </summary>
        public override int Arity
        {
            get { return 2; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TnlOperation GetChild(int i)
        {
            if (i == 0)
            {
                return operandA;
            }
            else if (i == 1)
            {
                return operandB;
            }
            else
            {
                throw new DataTreeTnlException(new ArgumentOutOfRangeException("Cannot access operand at position " + i + ".  Compare operation only has 2 operands."));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Bool; }
        }

        /// <summary>
        /// Evaluate compile is not defined for this operation because it needs to
        /// be specialized without knowing the types.  Therefore, the "compareOp" member
        /// of this class must be fully initialized to check the data type below once 
        /// we can get the context from the DataTree covariant or navigator type
        /// info.
        /// </summary>
        /// <param name="compiledChildren"></param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren.Count < 2)
            {
                throw new DataTreeTnlException("Internal compilation error -- Binary Operators require 2 arguments");
            }

            this.operandA = compiledChildren[0];
            this.operandB = compiledChildren[1];

            TnlOperation tnlOperation = this;
            if(operandA.IsImmediate && operandB.IsImmediate)
            {
                TnlEvaluator evaluator = new TnlEvaluator();
                evaluator.Init(this, null, null);
                bool? result;
                result = evaluator.EvaluateToObj() as bool?;

                if (result != null)
                {
                    tnlOperation = new TnlOpImmBool(result);
                }
                else
                {
                    tnlOperation = TnlOpImmNull.Singleton;
                }
            }

            return tnlOperation; //so we can continue to compile stack, etc.
        }

        /// <summary>
        /// Derived class uses member var TnlOperator Op as member var to perform its comparision. (could use construct instead)
        /// </summary>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            //note right operand was pushed first
            object rOp = evaluator.Pop();
            object lOp = evaluator.Pop();

            if ((rOp == null) || (lOp == null))
            {
                return null;
            }
            else
            {
                int compareResult = Compare(lOp, rOp, evaluator);

                return ResolveCompare(compareResult, this.compareOp);
            }
        }

        public static bool? ResolveCompare(int result, ETnlCompareOperators compareOp)
        {
            switch (compareOp)
            {
                case ETnlCompareOperators.Equal:
                    return (result == 0);
                case ETnlCompareOperators.NotEqual:
                    return (result != 0);
                case ETnlCompareOperators.GreaterThan:
                    return (result > 0);
                case ETnlCompareOperators.GreaterOrEqual:
                    return (result >= 0);
                case ETnlCompareOperators.LessThan:
                    return (result < 0);
                case ETnlCompareOperators.LessOrEqual:
                    return (result <= 0);
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException());
            }
        }

        public override string ToString()
        {
            return this.GetType().ToString() + ", " + this.compareOp.ToString();
        }

        /// <summary>
        /// Creates child type-specific operation of binary +-*/, comparison operators
        /// </summary>
        /// <param name="compareOpType"></param>
        /// <param name="compiledChildren"></param>
        /// <returns></returns>
        internal static TnlOperation GetOperation(ETnlCompareOperators compareOpType, List<TnlOperation> compiledChildren)
        {
            if (compiledChildren.Count != 2)
            {
                throw new DataTreeTnlException("Internal compilation error -- Compare Operators require 2 arguments");
            }

            ETnlType lhsType = compiledChildren[0].ResultType;
            ETnlType rhsType = compiledChildren[1].ResultType;

            if (lhsType == ETnlType.Generic)
            {
                lhsType = rhsType;
                if (lhsType != ETnlType.Generic)
                    compiledChildren[0] = TnlOpCast.CreateTnlOpCast(compiledChildren[0], lhsType);
            }
            else if (rhsType != lhsType)
            {
                compiledChildren[1] = TnlOpCast.CreateTnlOpCast(compiledChildren[1], lhsType);
            }

            TnlOperation operation;
            switch (lhsType)
            {
                case ETnlType.Bool:
                    operation = new TnlOpCompareBool(compareOpType);
                    break;
                case ETnlType.Null:
                    operation = TnlOpImmNull.Singleton;
                    break;
                case ETnlType.Number:
                    operation = new TnlOpCompareNumber(compareOpType);
                    break;
                case ETnlType.Str:
                    operation = new TnlOpCompareStr(compareOpType);
                    break;
                case ETnlType.Generic:
                    operation = new TnlOpCompareGeneric(compareOpType);
                    break;
                case ETnlType.Node:
                    //index must resolve to Num...
                    for(int i=0; i < 2; i++)
                    {
                        TnlOpCast tnlOpCast = compiledChildren[i] as TnlOpCast;
                        if (tnlOpCast != null)
                        {
                            compiledChildren[i] = tnlOpCast.SwitchType(ETnlType.Number);
                        }
                        else
                        {
                            compiledChildren[i] = TnlOpCast.CreateTnlOpCast(compiledChildren[i], ETnlType.Number);
                        }
                    }
                    operation = new TnlOpCompareNumber(compareOpType);
                    break;
                case ETnlType.Obj:
                case ETnlType.List:
                case ETnlType.Range:
                case ETnlType.Method:
                    throw new DataTreeTnlException(new NotImplementedException("Cannot compare operands of type " +
                        lhsType.ToString() + " in this version."));
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException());
            }

            return operation;
        }
    }
}
