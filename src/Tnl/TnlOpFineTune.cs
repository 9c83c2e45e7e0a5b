using System;
using Intel.DAL.Common.BinaryUtilities;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    //Requirement:.FineTune(shared _packageRegion.Cpu::CPU[], _bootCpuIndex);
    /// <summary>
    /// Reduces a tree to a user specified subtree range.  
    /// Notes:  
    /// 
    /// * SlicerOp LHS is a TreeNav expression.
    /// * SlicerOp RHS can be a node expression or a string or node expression that resolves to a string.  If
    ///   a string is used, we must just pass in the register...therefore, the operator level, ".str", is not
    ///   applicable in the grammar.
    /// </summary>
    public class TnlOpFineTune : TnlOperation
    {
        private TnlOperation[] children; 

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
        public override ETnlType ResultType
        {
            get
            {
                return ETnlType.Node;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TnlOperation GetChild(int i)
        {
            if (this.children == null)
            {
                throw new DataTreeTnlException("Can't get child before compilation");
            }

            if ((i < 0) || (i >= this.Arity))
            {
                throw new IndexOutOfRangeException("Fine Tune only has 2 children, can't get child " + i);
            }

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
            this.children = compiledChildren.ToArray();

            if (compiledChildren[0].ResultType == ETnlType.List)
            {
                TnlOpList tnlOpList = compiledChildren[0] as TnlOpList;

                if (tnlOpList != null)
                {
                    tnlOpList.CompileListToAllOneType(ETnlType.Number);
                    this.children[0] = tnlOpList;
                }
                else
                {
                    throw new DataTreeTnlException(new NotSupportedException("Can't slice a List type that is not TnlOpList right now: " + compiledChildren[0].GetType().ToString()));
                }
            }
            else if(compiledChildren[0].ResultType == ETnlType.Range)
            {
                this.children[0] = compiledChildren[0];
            }
            else if (compiledChildren[0].ResultType != ETnlType.Number)
            {
                TnlOpCast tnlOpCast = TnlOpCast.CreateTnlOpCast(compiledChildren[0], ETnlType.Number);
                this.children[0] = tnlOpCast;
            }
            else
            {
                this.children[0] = compiledChildren[0];
            }

            return this; //so we can continue to compile stack, etc.
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            object rOp = evaluator.Pop();
            object selection = evaluator.Pop();
            // a single number selects one bit
            IndexList slice = TnlOpSlicer.CreateIndexList(selection is BitData ? new[] { selection } : selection as System.Collections.IList);
            TreeNav navTree = rOp as TreeNav;

            if (navTree == null)
            {
                return null;
            }

            IndexListStandard navTreeIndices = new IndexListStandard(navTree.Indices);
            if (navTreeIndices.IsSubset(slice))
            {
                navTree.CurrentIndices = slice;
                return navTree;
            }
            else
            {
                return null;
            }
        }
    }
}
