/*
 * Constant number node that compiles to itself and evaluates to its stored BitData.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;


namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpImmNumber : TnlOperation
    {
        private BitData number;

        public TnlOpImmNumber(BitData immNumber)
        {
            // A null number is refused, so Evaluate and ToString have a value to use.
            if (immNumber == null)
            {
                throw new DataTreeTnlException(new ArgumentNullException("immNumber", "Cannot initialize an immediate number with null"));
            }
            this.number = immNumber;
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Number; }
        }

        public override int Arity
        {
            get { return 0; }
        }

        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // The same stored instance is returned on every evaluation.
            return number;
        }
        public override string ToString()
        {
            return "ImmNumber: " + this.number.ToString();
        }
    }
}
