/*
 * Reads a labelled variable from the evaluator; it is the lookup side of the label binding op. It
 * has no children and is never immediate, and its type stays Generic because the value is known
 * only at evaluation time.
 */
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
	public class TnlOpLabelLookup : TnlOperation
	{
        private string _label;
        private ETnlType _resultType = ETnlType.Generic; 

        public TnlOpLabelLookup(string label)
        {
            _label = label;
        }

        public override int Arity
        {
            get { return 0; }
        }

        public override ETnlType ResultType
        {
            get { return _resultType; }
        }

        /// <summary>
        /// Reporting false keeps ops such as the eval op from evaluating it at compile time with an
        /// empty evaluator, which would hold no variables.
        /// </summary>
        public override bool IsImmediate
        {
            get { return false; }
        }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            object result;
            // A missing label throws instead of yielding null, so undeclared names are reported at
            // once.
            if (evaluator.TryGetVar(_label, out result))
                return result;
            else
                throw new DataTreeTnlException("Evaluator cannot find a value for variable '" + _label + "'.  It's either not declared, or evaluator was not initialized for it.");
        }
	}
}
