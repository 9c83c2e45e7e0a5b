/*
 * Folds a list from left to right with a method. The first element starts an accumulator; for each
 * further element the method body runs with variables acc and upd set, and its result becomes the
 * new accumulator. Compile requires the second child to be a method declaration, keeps its body
 * and lowers the arity to 1, so only the list is taken from the stack; other argument kinds throw.
 * A subject known not to be a list or range makes Compile return the subject itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpFold : TnlOperation
    {
		/// <summary>
		/// Variable names through which the method body sees the running accumulator and the next
		/// element.
		/// </summary>
		protected const string VAR_ACC = "acc";
		protected const string VAR_UPD = "upd";

        private ETnlType resultType = ETnlType.Generic;
        protected TnlOperation listSubject;
        protected TnlOperation listArgs;
        /// <summary>
        /// Starts at 2 and drops to 1 once Compile has taken the method body out of the argument.
        /// </summary>
        protected int arity = 2;
        
        private TnlOperation op;

        public override int Arity
        {
            get { return arity; }
        }

        public override TnlOperation GetChild(int i)
        {
            if (i == 0) return listSubject;
            if (i == 1 && arity == 2) return listArgs;
            throw new IndexOutOfRangeException("Current Fold operation has arity " + arity.ToString()
                + ", can't get child operation with position index " + i.ToString());
        }

        public override ETnlType ResultType
        {
            get
            {
                return resultType;
            }
        }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if (compiledChildren == null || compiledChildren.Count < 1)
                throw new DataTreeTnlException (new ArgumentException("children"));
            listSubject = compiledChildren[0];
            listArgs = compiledChildren[1];
            if (listSubject.ResultType == ETnlType.List || listSubject.ResultType == ETnlType.Range)
            {
                // The fold yields one element-sized value, so the result type is the list's
                // element type.
                resultType = listSubject.ListResultType;
            }
			else if (listSubject.ResultType != ETnlType.Generic)
			{
				// A known scalar subject replaces the fold in the tree, so folding a single value
				// yields that value and the method is dropped.
				return listSubject;
			}
            if (listArgs.ResultType == ETnlType.Method)
            {
                this.op = listArgs.GetChild(0);
                listArgs = null;
                arity = 1;
            }
            else if (listArgs.ResultType == ETnlType.List)
            {
                throw new DataTreeTnlException(new NotImplementedException("no list args supported for fold yet, only a method right now"));
            }
            else if (listArgs.ResultType != ETnlType.Generic)
            {
                throw new DataTreeTnlException("fold method expecting an argument list (even if empty), not a type " + listArgs.ResultType.ToString());
            }
            else
            {
                throw new DataTreeTnlException(new NotImplementedException("Can't have Generics just yet for fold method"));
            }
            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
			IList list;
			// With arity 1 only the list is on the stack. With arity 2 the op sits above the list
			// because it was pushed last, so it is popped first.
			TnlOperation op = arity > 1 ? evaluator.Pop() as TnlOperation : this.op;
			list = evaluator.Pop() as IList;
			// A missing method, a value that is not a list, or an empty list gives null.
			if (op == null || list == null || list.Count == 0)
				return null;

        	// Example: list [1,2,3] with body acc+upd starts with acc=1, then acc=1+2=3, then
        	// acc=3+3=6, and returns 6. A one-element list returns that element without running
        	// the body.
        	TnlEvaluator foldEvaluator = new TnlEvaluator(op, evaluator);
			object acc = list[0];
			for (int i = 1; i < list.Count; i++)
		    {
				foldEvaluator.SetVar(VAR_ACC, acc);
				foldEvaluator.SetVar(VAR_UPD, list[i]);
				acc = foldEvaluator.EvaluateToObj();
			}

			return acc;
        }
    }
}
