/*
 * Decides whether a tree node matches a TNL name pattern. DetermineStringMatch scans a run of
 * letters, digits, underscores, stars and backticks from a given index and picks a matcher by what
 * it found. The options are plain case-insensitive equality, backticks as single-character
 * wildcards, stars as prefix, suffix, contains or regex matching, or a regex when both appear.
 * EvaluateVertex applies the chosen matcher to a navigator's name; the subscript wrapper also
 * intersects the node's subscripts with requested ones and reports the overlap.
 */
namespace Intel.DAL.Common.DataTree.Tnl
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Intel.DAL.Common.BinaryUtilities;

    /// <summary>
    /// Init is a no-op hook for subclasses. EvaluateVertex reports whether a node matches and which
    /// of its subscripts matched, or null when subscripts don't apply.
    /// </summary>
    public abstract class TnlFindMatcher
    {
        public virtual void Init(TnlEvaluator evaluator, TnlOperation op)
        {
        }

        public abstract bool EvaluateVertex(TreeNav navigator, out IndexList matchingSubscripts);
    }

    public class TnlNameEqualityComparer
    {
        /// <summary>
        /// Names compare ordinally, ignoring case, so "Foo" equals "FOO".
        /// </summary>
        public static bool NameEquals(string a, string b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Sets the pattern directly; matching stays plain equality with no wildcard processing.
    /// </summary>
    public class TnlFindMatcherNameManual : TnlFindMatcherName
    {
        public void SetNameStr(string nameStr)
        {
            queryStr = nameStr;
        }
    }

    public class TnlFindMatcherName : TnlFindMatcher
    {
        protected string queryStr;
        public string QueryStr
        {
            get
            {
                return queryStr;
            }

            internal set
            {
                queryStr = value;
            }
        }

        public virtual bool Match(string str)
        {
            return TnlNameEqualityComparer.NameEquals(queryStr, str);
        }

        public virtual bool IsList
        {
            get { return false; }
        }

        public virtual bool HasWildcards
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Plain name matchers never report subscripts.
        /// </summary>
        public override bool EvaluateVertex(TreeNav navigator, out IndexList matchingSubscripts)
        {
            matchingSubscripts = null;
            if (Match(navigator.Name))
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return "TnlFindMatcherName: " + QueryStr;
        }

        /// <summary>
        /// Stops at the first character outside the name set and leaves index there, so the caller
        /// continues parsing from that point; positions are recorded relative to the start. For
        /// example, "foo*.bar" from 0 stops at '.' with index 4, pattern "foo*" and a star at 3,
        /// giving a StartsWith matcher for "foo". If the start holds no name character, it returns
        /// null and index is unchanged.
        /// </summary>
        public static TnlFindMatcherName DetermineStringMatch(string str, ref int index)
        {
            int len = str.Length;

            List<int> starPositions = null;
            List<int> backtickPositions = null;
            int beginningIndex = index;
            while (index < len)
            {

                if ((str[index] < 'a' || str[index] > 'z')
                    && (str[index] < '0' || str[index] > '9')
                    && (str[index] < 'A' || str[index] > 'Z')
                    && str[index] != '_'
                    && str[index] != '*'
                    && str[index] != '`')
                {
                    break;
                }

                if (str[index] == '`')
                {
                    if (backtickPositions == null)
                        backtickPositions = new List<int>(3);
                    backtickPositions.Add(index - beginningIndex);
                }
                else if (str[index] == '*')
                {
                    if (starPositions == null)
                        starPositions = new List<int>(3);
                    starPositions.Add(index - beginningIndex);
                }

                ++index;
            }

            TnlFindMatcherName nameMatcher = null;

            string nodeNameMatcherQueryStr = str.Substring(beginningIndex, index - beginningIndex);
            if (beginningIndex != index)
            {
                if (backtickPositions != null)
                {
                    if (starPositions != null)
                    {
                        nameMatcher = new TnlFindMatcherNameStarsAndBackticks(nodeNameMatcherQueryStr);
                    }
                    else
                    {
                        nameMatcher = new TnlFindMatcherNameTicks(nodeNameMatcherQueryStr, backtickPositions);
                    }
                }
                else if (starPositions != null)
                {
                    nameMatcher = new TnlFindMatcherNameStars(nodeNameMatcherQueryStr, starPositions);
                }
                else
                {
                    // simpler impl just for basic name matching
                    nameMatcher = new TnlFindMatcherName();
                    nameMatcher.queryStr = nodeNameMatcherQueryStr;
                }
            }
            return nameMatcher;
        }
    }

    public class TnlFindMatcherNameTicks : TnlFindMatcherName
    {
        private List<int> backtickPositions;
 
        public TnlFindMatcherNameTicks(string queryStr, List<int> backtickPositions)
        {
            this.queryStr = queryStr;
            this.backtickPositions = backtickPositions;

            if (backtickPositions == null || backtickPositions.Count == 0)
            {
                throw new DataTreeTnlException("Internal Usage Error: can't create a specialty matcher for backticks if there are none in the query string!");
            }
        }

        public override bool HasWildcards
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each backtick matches any single character: the candidate's characters at the backtick
        /// positions are overwritten with backticks before a case-insensitive comparison. Pattern
        /// "a`c" with position 1 matches "abc" and "AXC". A candidate too short to reach a position
        /// fails at once, and the lengths must also agree for equality.
        /// </summary>
        public override bool Match(string str)
        {
            char[] strChars = str.ToCharArray();
            foreach (int pos in backtickPositions)
            {
                if (pos >= str.Length)
                    return false;

                strChars[pos] = '`';
            }

            str = new string(strChars);

            return String.Equals(queryStr, str, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class TnlFindMatcherNameStars : TnlFindMatcherName
    {
        protected EStrMatch matchType;

        protected TnlFindMatcherNameStars() { }

        public TnlFindMatcherNameStars(string nodeNameMatcherStr, List<int> starPositions)
        {
            if (starPositions == null || starPositions.Count == 0)
            {
                throw new DataTreeTnlException("Internal Usage Error: can't create a specialty matcher for stars if there are none in the query string!");
            }

            GetStarMatchType(nodeNameMatcherStr, starPositions, out matchType, out queryStr);
        }

        public override bool HasWildcards
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the first and last positions, which DetermineStringMatch records in ascending
        /// order. One leading star gives EndsWith, one trailing star StartsWith, and exactly a
        /// leading and a trailing star Contains, each with the stars stripped: "*ab" gives EndsWith
        /// "ab", "ab*" StartsWith "ab", "*ab*" Contains "ab". Anything else becomes an anchored
        /// regex with each star as .*, so "a*b" gives "^a.*b$".
        /// </summary>
        public static void GetStarMatchType(string str, List<int> starPositions, out EStrMatch matchType, out string matchStr)
        {
            int starCount = starPositions.Count;
            bool startedWithStar = starPositions[0] == 0;
            bool endedWithStar = starPositions[starPositions.Count - 1] == str.Length - 1;

            if (starCount == 1 & startedWithStar == true)
            {
                matchType = EStrMatch.EndsWith;
                matchStr = str.Substring(1);
            }
            else if (starCount == 1 & endedWithStar == true)
            {
                matchType = EStrMatch.StartsWith;

                matchStr = str.Substring(0, str.Length - 1);
            }
            else if (starCount == 2 & startedWithStar == true && endedWithStar == true)
            {
                matchType = EStrMatch.Contains;

                matchStr = str.Substring(1, str.Length - 2);
            }
            else
            {
                matchType = EStrMatch.Regex;
                // replace . with \.
                matchStr = str.Replace(".", "\\.");
                matchStr = matchStr.Replace("*", ".*");
                matchStr = "^" + matchStr + "$";
            }
        }

        /// <summary>
        /// The Regex case ignores case and relies on the anchors added when the pattern was built,
        /// so the whole name must fit.
        /// </summary>
        public override bool Match(string str)
        {
            bool cmp;
            switch (matchType)
            {
                case EStrMatch.Equals:
                    cmp = String.Equals(queryStr, str, StringComparison.OrdinalIgnoreCase);
                    break;
                case EStrMatch.StartsWith:
                    cmp = str.StartsWith(queryStr, StringComparison.OrdinalIgnoreCase);
                    break;
                case EStrMatch.EndsWith:
                    cmp = str.EndsWith(queryStr, StringComparison.OrdinalIgnoreCase);
                    break;
                case EStrMatch.Contains:
                    cmp = str.IndexOf(queryStr, StringComparison.OrdinalIgnoreCase) >= 0;
                    break;
                case EStrMatch.Regex:
                    cmp = System.Text.RegularExpressions.Regex.Match(str, queryStr, RegexOptions.IgnoreCase).Success;
                    break;
                default:
                    throw new DataTreeTnlException(new ArgumentOutOfRangeException("matchType"));
            }
            return cmp;
        }

        public override string ToString()
        {
            return base.ToString() + " (MatchType=" + matchType.ToString() + ")";
        }
    }

    public class TnlFindMatcherNameStarsAndBackticks : TnlFindMatcherNameStars
    {
        /// <summary>
        /// Backticks become single-character dots and stars become .*, anchored, so "a`*" becomes
        /// "^a..*$", which needs at least one character after "a".
        /// </summary>
        public TnlFindMatcherNameStarsAndBackticks(string nodeNameMatcherQueryStr)
        {
            matchType = EStrMatch.Regex;

            // replace . with \.
            queryStr = nodeNameMatcherQueryStr.Replace(".", "\\.");
            queryStr = queryStr.Replace("*", ".*");
            queryStr = queryStr.Replace("`", ".");

            // anchor so the whole name has to match
            queryStr = "^" + queryStr + "$";
        }
    }

    /// <summary>
    /// Wraps another name matcher and limits matches to nodes whose subscripts overlap a requested
    /// set; a null set accepts any subscripts.
    /// </summary>
    public class TnlFindMatcherNameWithSubscripts : TnlFindMatcherName
    {
        private TnlFindMatcherName _matcher;
        private IndexList _subscripts;

        public TnlFindMatcherNameWithSubscripts(TnlFindMatcherName matcher, IndexList subscriptSlicer)
	    {
            this._matcher = matcher;
            // Copies the inner pattern so QueryStr and ToString show it.
            queryStr = matcher.QueryStr;

            _subscripts = subscriptSlicer;
	    }

        public override bool Match(string str)
        {
            return _matcher.Match(str);
        }

        /// <summary>
        /// True when the set is absent or has more than one entry, so a match can yield several
        /// elements; a single requested subscript gives false.
        /// </summary>
        public override bool IsList
        {
            get
            {
                return _subscripts == null || _subscripts.Count > 1;
            }
        }

        public override bool HasWildcards
        {
            get
            {
                return _matcher.HasWildcards;
            }
        }

        /// <summary>
        /// With no requested set, the node's own subscripts are returned as the match. Otherwise
        /// the node needs subscripts and a non-empty intersection with the requested ones; failing
        /// that, it returns false with null subscripts.
        /// </summary>
        public override bool EvaluateVertex(TreeNav navigator, out IndexList matchingSubscripts)
        {
            if (_matcher.Match(navigator.Name))
            {
                if (_subscripts == null)
                {
                    matchingSubscripts = navigator.Subscripts;
                    return true;
                }
                else if (navigator.Subscripts != null)
                {
                    matchingSubscripts = _subscripts.GetIntersectionWith(navigator.Subscripts);

                    if (matchingSubscripts.IsEmpty == false)
                        return true;
                }
            }
            matchingSubscripts = null;
            return false;
        }
    }
}
