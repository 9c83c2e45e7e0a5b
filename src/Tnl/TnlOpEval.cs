/*
 * Runs a TNL expression that is given as a string. The string operand is lexed and compiled into a
 * fresh operation tree, then run by a new evaluator positioned at the node on top of the caller's
 * dot stack and sharing its variable table. When the string operand is immediate, Compile
 * evaluates it once, keeps the compiled tree in its place and drops the arity to zero. Otherwise
 * Evaluate pops the string from the evaluator's stack and recompiles it on every call, overwriting
 * _strOp.
 */
using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
	public class TnlOpEval : TnlOperation
	{
        #region Private Vars
        /// <summary>
        /// True while the string can only be known at evaluation time; cleared once Compile has
        /// turned an immediate string into an operation tree.
        /// </summary>
        private bool _dependentStr = true;
        private TnlOperation _strOp;
        #endregion

        #region TnlOperation overrides

        public override int Arity
        {
            // With the string already compiled, the evaluator has no operand to push for this op.
            get { return _dependentStr ? 1 : 0; }
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Generic; }
        }

        public override TnlOperation GetChild(int i)
        {
            if (i == 0) return _strOp;
            throw new TnlBadGetChildIndexException(this, i, Arity);
        }

        public override TnlOperation Compile(System.Collections.Generic.List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            if(compiledChildren == null || compiledChildren.Count < 1)
                throw new DataTreeTnlException (new ArgumentException("children"));

            _strOp = compiledChildren[0];
            if (_strOp.IsImmediate)  // no dependence
            {
                TnlEvaluator eval = new TnlEvaluator(); // empty
                eval.Init(_strOp, null, null);
                string str = eval.EvaluateToObj() as string; // It's evil immediate cool
                _strOp = CompileStr(str);
                _dependentStr = false;
            }
            return this;
        }

        /// <summary>
        /// lex and compile a string that comes from the op eval
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private TnlOperation CompileStr(string str)
        {
            TnlLexer l = new TnlLexer();
            TnlToken tok = l.Lex(str);
            TnlCompiler compiler = new TnlCompiler();
            return compiler.Compile(tok);
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            TreeNav nav = evaluator.DotStackTop as TreeNav;
            if (_dependentStr) // must compile
            {
                string str = evaluator.Pop() as string;
                // Without a node on the dot stack, or if the popped value is not a string, the
                // result is null and nothing is compiled.
                if (nav == null || str == null)
                    return null;
                _strOp = CompileStr(str);
            }
            // The inner evaluator shares the caller's variable table, so labels set outside are
            // visible inside the evaluated string.
            TnlEvaluator eval = new TnlEvaluator(_strOp, nav, evaluator.varTable);
            return eval.EvaluateToObj();
        }

        #endregion
    }
}
