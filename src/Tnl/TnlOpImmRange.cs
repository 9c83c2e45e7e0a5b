/*
 * Constant range node: it compiles to itself, evaluates to its stored TnlIndexRange, and reports
 * Number through ListResultType as the type of the range's elements.
 */
using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpImmRange : TnlOperation
    {
        private TnlIndexRange range;

        public TnlOpImmRange(TnlIndexRange immRange)
        {
            // A null range is refused at construction, so Evaluate and ToString have a value to
            // use.
            if (immRange == null)
            {
                throw new DataTreeTnlException(new ArgumentNullException("immRange", "Cannot initialize an immediate range with null"));
            }
            this.range = immRange;
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Range; }
        }

        public override ETnlType ListResultType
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
            return range;
        }
        public override string ToString()
        {
            return "ImmRange: " + this.range.ToString();
        }
    }
}
