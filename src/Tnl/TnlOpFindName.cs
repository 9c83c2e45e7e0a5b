/*
 * Finds nodes by name, starting from the node on top of the evaluator's dot stack and searching
 * downward, or upward when Up is set. The token fixes at construction whether one node or a list
 * is produced. Evaluate turns the dot flags into find flags. It returns a node or a list on a
 * match, and null or an empty list when nothing matches.
 */
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Only knows how to find names.  Never subscripts or predicates.
    /// </summary>
    public class TnlOpFindName : TnlOpNavigator
    {
        #region Private vars
        protected TnlFindMatcherName matcher;
        protected ETnlDot dot;
        protected ETnlType resultType;
        #endregion

        /// <summary>
        /// Set by TnlOpUp's Compile, which switches the search to TryFindUp.
        /// </summary>
        internal bool Up = false;

        #region Constructors
        public TnlOpFindName(TnlTokenNodeName token)
        {
            if (token == null) throw new DataTreeTnlException("Internal Lexing Error: token is not a TnlTokenNodeName.");
            matcher = token.Matcher;
            dot = token.Dot;
            // For example, a non-list matcher with ETnlDot.None gives Node, while any dot value at
            // all gives List.
            resultType = (matcher.IsList || dot != ETnlDot.None) ? ETnlType.List : ETnlType.Node;
        }
        #endregion

        #region TnlOperation virtual stuff

        public override ETnlType ResultType { get { return resultType; } }

        public override ETnlType ListResultType { get { return ETnlType.Node;  } }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            TreeNav nav = evaluator.DotStackTop as TreeNav;
            if (nav == null)
                return null;

            List<TreeNav> results = null;

			// The matcher is initialised with an evaluator that carries only the caller's variable
			// table and has no op or node.
			TnlEvaluator fake = new TnlEvaluator((TnlOperation)null, (TreeNav)null, evaluator.varTable);
			matcher.Init(fake, null);

            // Partial is always set. SingleNode is added only when one node is wanted, and the
            // shallow and all-subscripts dot bits map onto their find flags.
            ETnlFindFlags flags = ETnlFindFlags.Partial;
            if (resultType != ETnlType.List)
                flags |= ETnlFindFlags.SingleNode;
            if ((dot & ETnlDot.ZFlagShallow) != 0)
                flags |= ETnlFindFlags.Shallow;
            if ((dot & ETnlDot.ZFlagAllSubscripts) != 0)
                flags |= ETnlFindFlags.AllSubscripts;

            bool found = Up
                       ? TnlFindLib.TryFindUp(nav,matcher,flags, ref results)
                       : TnlFindLib.TryFind(nav, matcher, flags, ref results);
            // A miss gives an empty list for List results, so callers still get a list, and null
            // for Node results.
            if (found)
                return (ResultType == ETnlType.List) ? (object)results: (object)results[0];
            else
                return (ResultType == ETnlType.List) ? (object)new List<TreeNav>(0): null;
        }

        #endregion
    }
}
