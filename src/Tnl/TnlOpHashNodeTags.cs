/*
 * Looks up a tag on the node at the top of the evaluator's dot stack and yields its string value.
 * With a plain name the tag is read directly; with wildcards the tag keys are scanned and the
 * first match wins. The result is null when the top is not a TreeNav or no tag matches.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    public class TnlOpHashNodeTags : TnlOpNavigator
    {

        private TnlFindMatcherName matcher;

        public TnlOpHashNodeTags(TnlFindMatcherName nameMatcher)
        {
            matcher = nameMatcher;
        }

        public override ETnlType ResultType
        {
            get { return ETnlType.Str; }
        }

        public override object Evaluate(TnlEvaluator evaluator)
        {
            // Any non-node on the dot stack gives null rather than an error.
            TreeNav n = evaluator.DotStackTop as TreeNav;
            if (n == null)
            {
                return null;
            }
            if (!matcher.HasWildcards)
            {
                string str;
                if (n.TryGetTagValue(matcher.QueryStr, out str))
                {
                    return str;
                }
                else
                {
                    return null;
                }
            }
            else 
            {
                // Several keys may match a wildcard; the value returned belongs to whichever comes
                // first in GetTagKeys order.
                foreach (string tag in n.GetTagKeys())
                {
                    if (matcher.Match(tag))
                    {
                        string retVal;
                        n.TryGetTagValue(tag, out retVal);
                        return retVal;
                    }
                }
                return null;
            }
        }
    }
}
