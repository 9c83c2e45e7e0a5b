/*
 * Filters a value with a method. Each element of a list, or a non-list value treated as a
 * one-element list, is evaluated with the method body, and it is kept when the result casts to
 * true. Compile requires the second child to be a method declaration, keeps its body and sets
 * arity 1, so at evaluation only the subject is popped. Apart from the null cases, the result is a
 * new List<object>, which may be empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpKeep : TnlOperation
    {
        private ETnlType resultType = ETnlType.Generic;
        protected TnlOperation listSubject;
        protected TnlOperation listArgs;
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
            throw new IndexOutOfRangeException("Current Keep operation has arity " + arity.ToString()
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
                throw new DataTreeTnlException(new ArgumentException("children"));
            listSubject = compiledChildren[0];
            listArgs = compiledChildren[1];
            if (listSubject.ResultType == ETnlType.List || listSubject.ResultType == ETnlType.Range)
            {
                // For a list or range subject, the result type is its element type.
                resultType = listSubject.ListResultType;
            }
            else if (listSubject.ResultType != ETnlType.Generic)
            {
                // A non-list subject keeps its own type, because it is filtered as a list of one.
                resultType = listSubject.ResultType;
            }
            if (listArgs.ResultType == ETnlType.Method)
            {
                this.op = listArgs.GetChild(0);
                listArgs = null; // don't need this anymore, since we Evaluate with (op)
                arity = 1;
            }
            else
            {
                throw new DataTreeTnlException("keep method expecting a method, not a type " + listArgs.ResultType.ToString());
            }
            return this;
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // With arity 1 only the subject is on the stack; with arity 2 the method op sits above
            // it.
            TnlOperation op = arity > 1 ? evaluator.Pop() as TnlOperation : this.op;
            object o = evaluator.Pop();
            // A null subject gives null, not an empty list.
            if (op == null || o == null)
                return null;
            IList list = o as IList;
            if (list == null)
            {
                list = new List<object>();
                list.Add(o);
            }

            TnlEvaluator filterEvaluator = new TnlEvaluator(op, evaluator);
            List<object> ret = new List<object>();

            for (int i = 0; i < list.Count; i++)
            {
                // Each element is passed to Init in the node position, together with the caller's
                // variable table, so the body is evaluated against that element.
                filterEvaluator.Init(op, list[i], evaluator.varTable);
                // Results that cast to null or false are dropped. For example, [a,b,c] with a body
                // that is true only for b yields [b].
                bool? b = TnlOpCast.CastNow(filterEvaluator.EvaluateToObj(), ETnlType.Bool, evaluator) as bool?;
                if (b == true)
                    ret.Add(list[i]);
            }

            return ret;
        }
    }
}
