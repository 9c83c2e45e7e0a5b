/*
 * Short-circuits "and" and "or". Dive lays out the left operand, then a check op, then the right
 * operand and the logical op itself. The check pops the left value. When that value already
 * decides the result (false for and, true for or), the check skips the right operand's ops and the
 * logical op, and the left value stands as the result. Otherwise the logical op runs, pops the
 * right value and discards the left value that the check left behind.
 */
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
	public class TnlOpLogicalCheckBail : TnlOperation
	{
        private bool _and;
        /// <summary>
        /// The number of ops that follow the check: the right operand's ops plus the logical op.
        /// </summary>
        private int _skipOpsCount;

        public TnlOpLogicalCheckBail(bool and)
        {
            _and = and;
        }

        public void SetSkipOpsCount(int skipOpsCount)
        {
            _skipOpsCount = skipOpsCount;
        }

		public override int Arity { get { return 0; } }

        public override ETnlType ResultType { get { return ETnlType.Bool; } }

		public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
		{
		    return this;
		}

		public override object Evaluate(TnlEvaluator evaluator)
		{
            bool? val = evaluator.Pop() as bool?;
            // A null or non-bool left value never skips, so the right operand is still evaluated.
            if ((_and && val == false) || (_and == false && val == true))
            {
                evaluator.SkipOps(_skipOpsCount);    
            }

            return val;
		}
	}

	public class TnlOpLogical : TnlOpBinary
	{
        private bool _and;

        public TnlOpLogical(bool and)
            : base(ETnlType.Bool)
        {
            _and = and;
        }

        public override ETnlType ResultType { get { return ETnlType.Bool; } }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            bool? val = evaluator.Pop() as bool?;
            // This is the value the check op returned; it is dropped because the right operand
            // decides.
            object ignorable = evaluator.Pop(); // or, more realistically, skipped

            return val;
        }

        internal override void Dive(List<TnlOperation> list)
        {
            this.GetChild(0).Dive(list);
            TnlOpLogicalCheckBail check = new TnlOpLogicalCheckBail(_and);
            list.Add(check);
            int originalCount = list.Count;
            this.GetChild(1).Dive(list);
            list.Add(this);
            // Example: a right operand that dives to 3 ops, plus the logical op, gives cnt 4, so a
            // bail skips all 4.
            int cnt = list.Count - originalCount;
            check.SetSkipOpsCount(cnt);
        }
	}
}
