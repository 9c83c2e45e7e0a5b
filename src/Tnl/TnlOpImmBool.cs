/*
 * Constant boolean node: compiling returns it unchanged, and evaluating yields its stored value.
 * SingletonTrue and SingletonFalse are shared instances for the two values.
 */
using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpImmBool : TnlOperation
    {
        public static readonly TnlOpImmBool SingletonTrue = new TnlOpImmBool(true);
        public static readonly TnlOpImmBool SingletonFalse = new TnlOpImmBool(false);
        private bool? b;

        public TnlOpImmBool(bool? immBool)
        {

            // Null is refused, so Evaluate never yields null for this node.
            if (!immBool.HasValue)
            {
                throw new DataTreeTnlException(new ArgumentNullException("immBool", "Cannot initialize an immediate boolean with null"));
            }
            this.b = immBool;
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Bool; }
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
            return b;
        }

        public override string ToString()
        {
            return "ImmBool: " + this.b.ToString();
        }
    }
}
