using System;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Binary Tnl operators, e.g. +-*/> 
    /// </summary>
    public abstract class TnlOpBinary : TnlOperation
    {
        /// <summary>
        /// 
        /// </summary>
        protected const int arity = 2;

        /// <summary>
        /// The operand type of both lhc and rhc
        /// </summary>
        protected ETnlType operandType;

        /// <summary>
        /// 
        /// </summary>
        public override int Arity
        {
            get { return 2; }
        }

        /// <summary>
        /// 
        /// </summary>
        protected TnlOperation[] children = new TnlOperation[2];
        
        /// <summary>
        /// Instantiates the binary operator with it's operand type.
        /// </summary>
        /// <param name="operandType">type both operands are cast to</param>
        public TnlOpBinary(ETnlType operandType)
        {
            this.operandType = operandType;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TnlOperation GetChild(int i)
        {
            return this.children[i];
        }

        /// <summary>
        /// Instantiates this Operation on TnlCompiler pending compile (once we
        /// have TnlCompiler implemented and can actually compile things, this should
        /// be called from that function).
        /// </summary>
        /// <param name="compiledChildren">optional children for this operation</param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren.Count < 2)
            {
                throw new DataTreeTnlException("Internal compilation error -- Binary Operators require 2 arguments");
            }

            this.children = compiledChildren.ToArray();

            //typecast to expcted type stored in this.arg if necessary
            for (int i = 0; i < 2; i++)
            {
                if (children[i].ResultType != operandType)
                {
                    TnlOpCast tnlOpCast = TnlOpCast.CreateTnlOpCast(children[i], operandType);
                    children[i] = tnlOpCast;
                }
            }

            //evaluate immediate num + num
            TnlOperation tnlOperation = this;
            if (children[0].IsImmediate && children[1].IsImmediate)
            {
                TnlEvaluator evaluator = new TnlEvaluator();
                evaluator.Init(this, null, null);
                object obj = evaluator.EvaluateToObj();

                if(obj != null)
                {
                    if (ResultType == ETnlType.Number)
                    {
                        tnlOperation = new TnlOpImmNumber(obj as BitData);
                    }
                    else if (ResultType == ETnlType.Bool)
                    {
                        tnlOperation = new TnlOpImmBool(obj as bool?);
                    }
                    else
                    {
                        throw new DataTreeTnlException(new NotImplementedException("OpBinary can only result in Number or Bool right now, not " + ResultType.ToString()));
                    }
                }
                else
                {
                    tnlOperation = TnlOpImmNull.Singleton;
                }
            }
            return tnlOperation; //so we can continue to compile stack, etc.
        }
    }
}
