/*
 * Constant string node that compiles to itself and evaluates to its stored text. The constructor
 * refuses null, but the empty string is accepted.
 */
using System;
using System.Collections.Generic;


namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpImmStr : TnlOperation
    {
        private string str;

        public TnlOpImmStr(string immStr)
        {
            if (immStr == null)
            {
                throw new DataTreeTnlException(new ArgumentNullException("immStr", "Cannot initialize an immediate string with null"));
            }
            this.str = immStr;
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Str; }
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
            return str;
        }

        public override string ToString()
        {
            return "ImmString: " + this.str;
        }
    }
}
