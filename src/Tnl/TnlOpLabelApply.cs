/*
 * Binds a label to a value. The child's value, already on the evaluator's stack, is popped, stored
 * as a variable under the label, and returned as this op's own result. The result type follows the
 * child once Compile has run, and is Generic before that.
 */
using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
	public class TnlOpLabelApply : TnlOperation
	{
        protected TnlOperation _child;
        protected string _label;

        public TnlOpLabelApply(string label)
        {
            _label = label;
        }

        public override int Arity
        {
            get { return 1; }
        }

        public override ETnlType ResultType
        {
            get
            {
                if (_child != null)
                    return _child.ResultType;
                else
                    return ETnlType.Generic; 
            }
        }

        public override TnlOperation GetChild(int i)
        {
            if (i == 0) return _child;
            else throw new DataTreeTnlException(new ArgumentOutOfRangeException(""));
        }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren.Count < 1)
                throw new DataTreeTnlException("TnlOpApplyLabel needs one compiled child --missing.");
            // Only the first compiled child is kept; any further children are ignored.
            _child = compiledChildren[0];
            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // The value is returned as well as stored, so the labelled expression still yields its
            // value where it stands.
            object ob = evaluator.Pop();
            evaluator.SetVar(_label, ob);
            return ob;
        }

        public override string ToString()
        {
            return "Label Apply: " + _label;
        }
	}
}
