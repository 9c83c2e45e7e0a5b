using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Takes one child which casts to Boolean Tnl type (using TnlOpCast if necessary),
    /// then NOTs the result.
    /// </summary>
    public class TnlOpLogicalNot : TnlOperation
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
                throw new DataTreeTnlException("Not ! operator needs 1 child");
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
                throw new IndexOutOfRangeException("Not Operator only has one child, cannot get child " + i.ToString());
            }
            return this.child;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            object operand = evaluator.Pop();

            if (operand == null)
            {
                return null;
            }

            bool? value = TnlOpCast.CastNow(operand, ETnlType.Bool, evaluator) as bool?;

            return (value == null) ?
                (bool?)null :
                !value.Value;
        }
    }
}
