/*
 * Inverts every bit of a single Number operand. Compile requires exactly one compiled child, wraps
 * it in a TnlOpCast to Number when its result type differs, and returns this node without folding
 * immediate children. Evaluate then pops that one value from the evaluator stack and applies the
 * BitData ~ operator.
 */
using System;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// 
    /// </summary>
    public class TnlOpBitwiseInv : TnlOperation
    {
        /// <summary>
        /// Assigned only by Compile, so GetChild returns null before compilation.
        /// </summary>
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
            get { return ETnlType.Number; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="compiledChildren"></param>
        /// <param name="compiler"></param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            // Any count other than one is a compile error, whereas TnlOpBinary only rejects fewer
            // than two children.
            if (compiledChildren.Count != 1)
            {
                throw new DataTreeTnlException("Bitwise INV ~ operator needs 1 child");
            }

            this.child = compiledChildren[0];

            // ResultType is always Number, so a child of any other type gets a cast node in front
            // of it.
            if (this.child.ResultType != this.ResultType)
            {
                TnlOpCast cast = TnlOpCast.CreateTnlOpCast(this.child, this.ResultType);
                this.child = cast;
            }

            return this;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TnlOperation GetChild(int i)
        {
            if (i != 0)
            {
                // Only index 0 exists.
                throw new IndexOutOfRangeException("Bitwise INV ~ has one child, cannot get child " + i.ToString());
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
            BitData operand = evaluator.Pop() as BitData;

            // A null or non-BitData value yields null rather than throwing.
            if (operand == null)
            {
                return null;
            }

            return ~operand;
        }
    }
}
