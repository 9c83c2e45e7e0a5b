using System;
using System.Collections;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// This is a multipurpose operation used to check whether a register word is
    /// 1. Not null (in the case of Bool because there are only Boolean states - true, false or null).
    /// 2. Has a length greater than 0 (in the case of a list where an empty list must count
    ///    as false, otherwise indices might always resolve to true because they have 
    ///    a length of 1).
    /// It could be a question of whether they exist as well... but list and bool both are guaranteed to
    /// exist because otherwise they are null and fail check #1 above.
    /// </summary>
    public class TnlOpNotNullCheckAndNotEmptyListCheck : TnlOperation
    {
        private TnlOperation child;

        /// <summary>
        /// 
        /// </summary>
        public override int Arity
        {
            get { return 1; }
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Bool; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="compiledChildren"></param>
        /// <param name="compiler"></param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            //nothing to compile because we are not casting -- eventually TnlDataValue should be somewhere in
            //the tree for register types.  
            if(compiledChildren.Count != 1)
            {
                throw new DataTreeTnlException("CheckNullOrEmpty " + '?' + " needs 1 child");
            }

            this.child = compiledChildren[0];

            return this;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TnlOperation GetChild(int i)
        {
            if(i != 0)
            {
                throw new IndexOutOfRangeException("CheckNullOrEmpty only has one child, cannot get child " + i.ToString());
            }
            return this.child;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns>1. False if operand is null. 2. If operand is list, true only if list length >0.
        /// 3. If operand is bool, true only if true.
        /// Note that technically, a list must have length > 0 in order to read a TNL value as a string according
        /// to spec.  However, this is analagous behavior and register words of length 0 should not exist and be treatened
        /// as though they don't exist.  In other words, if list length == 0, that should be treated same as if operand
        /// is null.  Therefore, we can use this class as an ETnlValue.HasValue type.
        /// </returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            object operand = evaluator.Pop();
            bool? result;

            if ((this.child == null) || (operand == null))
            {
                result = false;
            }
            else
            {
                switch (this.child.ResultType)
                {
                    case ETnlType.Null:
                        result = false;
                        break;
                    case ETnlType.Bool:
                        result = (operand as bool?).GetValueOrDefault() == true;
                        break;
                    //at the moment, no data model can evaluate to a number===null, so this
                    //is here for potential future use.
                    case ETnlType.Node:
                    case ETnlType.Number:
                    case ETnlType.Obj:
                    case ETnlType.Range:
                    case ETnlType.Method:
                    case ETnlType.Generic:
                        result = true;
                        break;
                    case ETnlType.Str:
                        result = (operand is string);
                        break;
                    case ETnlType.List:
                        IList ol = operand as IList;
                        result = ((ol != null) && (ol.Count != 0));
                        break;
                    default:
                        throw new DataTreeTnlException(new ArgumentOutOfRangeException());
                }
            }

            return result;
        }
    }
}
