/*
 * Stands for the implicit operand of an expression, the value on top of the evaluator's dot stack.
 * It starts as Generic; Compile copies the type of the compiler's current implied argument so
 * later operators can be typed against it. EntryNode is a shared instance preset to Node.
 */
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpImpliedArgument : TnlOperation
    {
        public static readonly TnlOpImpliedArgument EntryNode = new TnlOpImpliedArgument() { resultType = ETnlType.Node };
        private ETnlType resultType;

        public TnlOpImpliedArgument()
        {
            resultType = ETnlType.Generic;
        }

        public override int Arity
        {
            get { return 0; }
        }


        public override bool IsImmediate
        {
            get
            {
                // It is never immediate, because its value is only known at evaluation time.
                return false;
            }
        }

        public override ETnlType ResultType
        {
            get { return this.resultType; }
        }

        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            // A List argument with children reports its element type instead, so a ListResultType
            // of Number makes this node Number. A childless List stays List.
            TnlOperation impl = compiler.CurrentImpliedArgument;
            resultType = impl.ResultType;
            if (resultType == ETnlType.List)
            {
                if (impl.Arity > 0)
                    resultType = impl.ListResultType; 
            }
            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            return evaluator.DotStackTop;
        }
    }
}
