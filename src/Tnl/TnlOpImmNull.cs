/*
 * Constant ^null node with no operands. It compiles to itself and evaluates to null.
 */
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpImmNull : TnlOperation
    {
        public static readonly TnlOpImmNull Singleton = new TnlOpImmNull();

        /// <summary>
        /// The private constructor leaves Singleton as the only instance.
        /// </summary>
        private TnlOpImmNull() { }
        public override ETnlType ResultType
        {
            get { return ETnlType.Null; }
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
            return null;
        }

        public override string ToString()
        {
            return "ImmNull: ^null";
        }
    }
}
