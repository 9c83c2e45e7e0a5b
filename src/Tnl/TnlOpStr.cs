using System;
using System.Collections.Generic;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// The operation corresponds to ".Str".  It results in the string value of a node when applied 
    /// to a TreeNav and doesn't do anything when applied to a string.
    /// </summary>
    public class TnlOpStr : TnlOperation
    {
        #region properties
        /// <summary>
        /// 
        /// </summary>
        public override int Arity
        {
            get { return 0; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override TnlOperation GetChild(int i)
        {
            throw new DataTreeTnlException(new ArgumentOutOfRangeException("Invalid child number " + i + " for type TnlOpStr"));
        }

        /// <summary>
        /// 
        /// </summary>
        public override ETnlType ResultType
        {
            get { return ETnlType.Str; }
        }
        #endregion

        #region methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="compiledChildren"></param>
        /// <param name="compiler"></param>
        /// <returns></returns>
        public override TnlOperation Compile(List<TnlOperation> compiledChildren, TnlCompiler compiler)
        {
            return this;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="evaluator"></param>
        /// <returns></returns>
        public override object Evaluate(TnlEvaluator evaluator)
        {
            object dotValue = evaluator.DotStackTop;

            if(dotValue == null)
            {
                return null;
            }

            return dotValue.ToString();
        }
        #endregion
    }
}
