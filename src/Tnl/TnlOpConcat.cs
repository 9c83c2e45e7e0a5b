using System;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;
using System.Collections;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// TnlOperation that concatenates/appends a value of one TnlOpEval type to another.  The appended value is always on the right.
    /// Valid ways to use this:
    /// - The left operand is a list.  The right operand will be added to the end of the left one.  This resolves to a List type
    ///   regardless of what the right side is.
    /// - Number concatenation:  Left and right sides  both resolves to a Number type.  No conversion.  Result is Number.
    /// - String concatenation:  If both sides resolve to strings, result is a string concatenation of the 2, where 
    ///   concatenation is appending string values of right-side operator to the left side.  If either side resolves to
    ///   null, then the result is null.
    ///
    /// Valid combinations include:
    /// * [3-7, 7],   9                                                    // List value consists of range 3-7 and index 7, adding value 9 to the end.
    /// * (5, ?-3),   (3-6000, ?0, ?15)                                    // List value continaing 5 indices: 5, 4, 3, 2, 1, 0
    /// * [b30, 4, 15, ?1-3, e7-f13e3],  [?_potentialIndices1, ?_potentialIndices2]    // Concatenates 2 potential list indices to produce a third.
    /// * [4,5,register1, 7 ], 4, 4                                        // list of length 5.
    /// * 5 3                                                              // Resolves to 53
    /// * 5+3+(16-5) (4-2)                                                 // Resolves to 35+11 (4-2) -> 46 (4-2)
    /// * (2-4) 5, 6                                                       // Resolves to 2-4 5 6   (left assoc)
    /// * _myRegister, "abc"                                               // Results in register str value with "abc" appended.
    /// * (0-3) (65-77) + "HELLO WORLD!"                                   // Invalid.
    /// * (0-3) (65-77), (3 + 4), 8                                        // Invalid ( [0-3, 65-77, 7, 8])
    /// </summary>
    public class TnlOpConcat : TnlOperation
    {
        private TnlOperation childA;
        private TnlOperation childB;
        private ETnlType resultType;

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get
            {
                return resultType;
            }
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
                return childA;
            }
            else if (i == 1)
            {
                return childB;
            }
            else
            {
                throw new IndexOutOfRangeException("Concatenate operation requires 2 operands, can't get child with position index " + i.ToString());
            }
        }

        /// <summary>
        /// Number of operands this operation takes
        /// </summary>
        public override int Arity
        {
            get { return 2; }
        }

        /// <summary>
        /// Instantiates this Operation on TnlCompiler pending compile (once we
        /// have TnlCompiler implemented and can actually compile things, this should
        /// be called from that function).
        /// </summary>
        /// <param name="children">optional children for this operation</param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> children, TnlCompiler compiler)
        {
            if ((children == null) || (children.Count < 2))
            {
                throw new ArgumentException("children");
            }
            childA = children[0]; //Left side
            childB = children[1]; //Right side

            resultType = ResolveOpType(childA, childB);

            //evaluate immediate concatenations
            if (childA.IsImmediate && childB.IsImmediate)
            {
                TnlEvaluator evaluator = new TnlEvaluator();
                evaluator.Init(this, null, null);
                object obj = evaluator.EvaluateToObj();
                TnlOperation result = null;

                if(obj != null)
                {
                    if (ResultType == ETnlType.Number)
                    {
                        result = new TnlOpImmNumber(obj as BitData);
                    }
                    else if (ResultType == ETnlType.Str)
                    {
                        result = new TnlOpImmStr(obj as string);
                    }
                    else
                    {
                        throw new DataTreeTnlException(new NotSupportedException("Immediate evaluaiton of OpConcat can only result in Number or Str right now, not " + childA.ResultType.ToString()));
                    }
                }

                return result;
            }

            return this; //so we can continue to compile stack, etc.
        }

        /// <summary>
        /// Resolves the result type of the concatenation, casting operands where needed.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private ETnlType ResolveOpType(TnlOperation a, TnlOperation b)
        {
            ETnlType resolvedTnlType;
            if (a.ResultType == ETnlType.List)
            {
                if (b.ResultType != ETnlType.List)
                {
                    childB = TnlOpCast.CreateTnlOpCast(b, ETnlType.List);
                }
                resolvedTnlType = ETnlType.List;
            }
            else if (b.ResultType == ETnlType.List)
            {
                childA = TnlOpCast.CreateTnlOpCast(a, ETnlType.List);
                resolvedTnlType = ETnlType.List;
            }
            else
            {
                switch (a.ResultType)
                {
                    case ETnlType.Number:
                        if (b.ResultType != ETnlType.Number)
                        {
                            TnlOpCast cast = TnlOpCast.CreateTnlOpCast(childB, ETnlType.Number);
                            childB = cast;
                        }
                        resolvedTnlType = ETnlType.Number;
                        break;
                    case ETnlType.Str:
                        resolvedTnlType = ETnlType.Str;
                        break;
                    //not a lot we can do with these types since they have no operands
                    //of our language accessible, so default them to generic
                    case ETnlType.Generic:
                        resolvedTnlType = ETnlType.Generic;
                        break;
                    default:
                        throw new DataTreeTnlException(
                            new ArgumentOutOfRangeException("TnlOpConcat doesn't not support basic type " + a.ResultType.ToString() +
                            " in operation " + a.ToString()));
                }
            }

            return resolvedTnlType;
        }

        /// <summary>
        /// Performs the binary Concatenation operation.
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            object b = evaluator.Pop();
            object a = evaluator.Pop();

            if ((a == null) || (b == null))
            {
                return null;
            }

            //cast properly
            this.resultType = TnlResultLib.GetTnlType(a);
            ETnlType rTypeB = TnlResultLib.GetTnlType(b);
            if (this.resultType == ETnlType.List)
            {
                b = TnlOpCast.CastNow(b, this.resultType, evaluator);
            }
            else if (rTypeB == ETnlType.List)
            {
                this.resultType = ETnlType.List;
                a = TnlOpCast.CastNow(a, this.resultType, evaluator);
            }

            return Eval(a, b);
        }

        /// <summary>
        /// Operation broken out to allow recursive evaluation
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private object Eval(object a, object b)
        {
            switch (resultType)
            {
                case ETnlType.Number:
                    {
                        BitData lOp = a as BitData;
                        BitData rOp = b as BitData;
                        if ((lOp == null) || (rOp == null))
                        {
                            return null;
                        }

                        //hack but not much we can do - same as
                        //what we are doing in OpEaluator (which
                        //was needed there to ensure correct
                        //compile as well) so added the same functions
                        BitData retData = new BitData(lOp.BitSize + rOp.BitSize);
                        retData.Write(rOp, 0);
                        retData.Write(lOp, rOp.BitSize);
                        return retData;
                    }
                case ETnlType.Str:
                    {
                        if ((a == null) || (b == null))
                        {
                            return null;
                        }

                        string lStr = a.ToString();
                        string rStr = b.ToString();
                        return lStr + rStr;
                    }
                case ETnlType.List:
                    {
                        IList lOp = a as IList;
                        IList rOp = b as IList;
                        if ((lOp == null) || (rOp == null))
                        {
                            return null;
                        }

                        List<object> retList = new List<object>(lOp.Count + rOp.Count);
                        foreach (object obj in lOp)
                        {
                            retList.Add(obj);
                        }
                        foreach (object obj in rOp)
                        {
                            retList.Add(obj);
                        }
                        return retList;
                    }
                //also means can't verify return type in this function
                case ETnlType.Null:
                case ETnlType.Bool:
                case ETnlType.Node:
                case ETnlType.Obj:
                case ETnlType.Generic:
                    {
                        throw new DataTreeTnlException("Bad result type " + this.childA.ResultType.ToString() + " for Concatenation, TNL compiler shouldn't have let this happen");
                    }
                default:
                    throw new DataTreeTnlException("Internal Error in TNL Concatenation op: result type out of range", new ArgumentOutOfRangeException());
            }
        }
    }
}
