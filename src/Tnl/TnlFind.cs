/*
 * Locates tree vertices from navigator positions and holds helpers that TNL evaluation uses.
 * FindDown sends plain dotted paths to FindPathDown, which turns each dot-prefixed segment into a
 * name matcher with ParseFindMatcher and runs TryFind breadth-first from every nav the previous
 * segment produced; other expressions go to the navigator's own evaluator. FindUp and TryFindUp
 * walk ancestors instead, Search scans names, elements, tags and values depth-first, and
 * GetHintForTnlFindMiss ranks near-miss child names by Damerau-Levenshtein distance. The rest
 * holds the TnlResult base with its throwing typed accessors, result construction from a type tag,
 * quoted-string extraction and TNL compilation.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl {
    /// <summary>
    /// Pairs a locator string with a navigator cloned at the matched vertex; Search builds the
    /// locator from the vertex path plus a suffix naming what matched, and ToString returns it.
    /// </summary>
    public class TreeSearchResult {
        internal TreeSearchResult(String tnl, TreeNav nav) {
            Tnl = tnl;
            Nav = nav;
        }

        public String Tnl { get; private set; }
        public TreeNav Nav { get; private set; }

        public override string ToString() {
            return Tnl;
        }
    }

    public class TnlFindLib {

        public static readonly string InvalidNameMessage = "Name must be alphanumeric and start with a letter --no whitespace or symbols (other than underscore)";

        public static bool IsValidName(string name) {
            return Constants.ValidNameRegex.IsMatch(name);
        }

        /// <summary>
        /// Decides whether a path can skip full TNL evaluation: true only when every character is a
        /// letter, digit, '.', '*', '`', '[' or ']', so "a.b[2]" passes while "a == 3" fails on its
        /// spaces and '='. An empty string also returns true because the loop never runs.
        /// </summary>
        public static bool IsSimplePath(string tnl) {
            for (int i = 0; i < tnl.Length; i++) {
                char c = tnl[i];
                if (!(char.IsLetterOrDigit(c) || c == '.' || c == '*' || c == '`' || c == '[' || c == ']')) return false;
            }
            return true;
        }

        /// <summary> split the id parts from subscript, and convert the subsript to an int </summary>
        public static void SplitId(string id, out string name, out int subscript) {
            // For "reg[4]" the name becomes "reg" and "4]" is trimmed to "4" before BitData parses
            // it; any parse failure is rewrapped as a DataTreeException naming the whole id.
            // Without a bracket the subscript is Constants.SubscriptNull.
            int i = id.IndexOf('[');
            if (i >= 0) {
                name = id.Substring(0, i);
                string indexString = id.Substring(i + 1).TrimEnd(']');
                try {
                    subscript = (int)new BitData(indexString).ToUInt32();
                }
                catch (Exception ex) {
                    throw new DataTreeException("poorly formatted Id subscript in " + id, ex);
                }
            }
            else {
                name = id;
                subscript = Constants.SubscriptNull;
            }
        }

        /// <summary> Find all nodes that match the criteria </summary>
        public static bool TryFind(TreeNav nav, TnlFindMatcher findMatch, ETnlFindFlags flags, ref List<TreeNav> results) {

            // Shallow stops descent below a matched vertex, Partial lets the search go past the
            // direct children of nav, SingleNode returns after the first vertex that matched, and
            // AllSubscripts expands each hit through CloneNavAllSubscripts over the depths from
            // just below nav to the hit's parent.
            var shallow = 0 != (flags & ETnlFindFlags.Shallow);
            var partial = 0 != (flags & ETnlFindFlags.Partial);
            var oneMatchOnly = 0 != (flags & ETnlFindFlags.SingleNode);
            var allSubscripts = 0 != (flags & ETnlFindFlags.AllSubscripts);
            var found = false;

            var startingDepth = nav.Depth;
            // Each queued nav sits on the first child of some vertex and the inner loop walks it
            // across its siblings, so the search is breadth-first over sibling groups and nav
            // itself is never tested.
            Queue<TreeNav> navsToStartSearchFrom = new Queue<TreeNav>();
            var start = nav.CloneNav();
            if (start.MoveToFirstChild())
                navsToStartSearchFrom.Enqueue(start);

            while (navsToStartSearchFrom.Count > 0) {
                start = navsToStartSearchFrom.Dequeue();
                do {
                    IndexList matchingSubscripts;
                    if (findMatch.EvaluateVertex(start, out matchingSubscripts)) {
                        // A null subscript list means the whole vertex matched; otherwise a
                        // separate clone is positioned on each listed subscript.
                        if (matchingSubscripts == null) {
                            // results is created only on the first hit, so a caller passing null
                            // gets null back when nothing matches, and a list passed in is
                            // appended to, which lets FindPathDown gather hits from several
                            // starting navs into one list.
                            results = results ?? new List<TreeNav>();
                            if (allSubscripts) {
                                results.AddRange(start.CloneNavAllSubscripts(startingDepth + 1, start.Depth - 1));
                            }
                            else {
                                results.Add(start.CloneNav());
                            }
                            found = true;
                        }
                        else
                        {
                            foreach (var subscript in matchingSubscripts) {
                                var matchingSubscriptNav = start.CloneNav();
                                if (!matchingSubscriptNav.TrySetCurrentSubscript(subscript))
                                    throw new DataTreeException("Find said subscript matched, but we cannot move the cloned nav to it.");

                                results = results ?? new List<TreeNav>();
                                if (allSubscripts) {
                                    results.AddRange(matchingSubscriptNav.CloneNavAllSubscripts(startingDepth + 1, matchingSubscriptNav.Depth - 1));
                                }
                                else {
                                    results.Add(matchingSubscriptNav);
                                }
                                found = true;
                            }
                        }
                        // With SingleNode this returns after the first matching vertex, which may
                        // still have added several navs when several of its subscripts matched.
                        if (oneMatchOnly && found) return true;
                        // continue in a do-while jumps to the loop condition, so the scan moves on
                        // to the next sibling but never queues the matched vertex's children.
                        if (shallow) continue;
                    }
                    // Children are queued only when Partial is set, which keeps non-partial
                    // searches to direct children, and never below a shortcut gate.
                    if (!start.IsShortcutGate && partial) {
                        var subNav = start.CloneNav();
                        if (subNav.MoveToFirstChild())
                            navsToStartSearchFrom.Enqueue(subNav);
                    }
                }
                while (start.MoveToNextSiblingVertex());
            }

            return found;
        }

        /// <summary>
        /// Walks ancestors from nav's parent toward the root. With Shallow the nearest matching
        /// ancestor ends the walk: a whole-vertex match adds that nav itself and returns, a
        /// subscript match adds every listed subscript and then breaks. Without Shallow every
        /// matching ancestor is collected, nearest first.
        /// </summary>
        public static bool TryFindUp(TreeNav nav, TnlFindMatcher findMatch, ETnlFindFlags flags, ref List<TreeNav> results) {
            var shallow = 0 != (flags & ETnlFindFlags.Shallow);
            var found = false;
            var start = nav.CloneNav();
            while (start.MoveToParent()) {
                IndexList matchingSubscripts;
                if (findMatch.EvaluateVertex(start, out matchingSubscripts)) {
                    if (matchingSubscripts == null) {
                        results = results ?? new List<TreeNav>();
                        if (shallow) {
                            results.Add(start);
                            return true;
                        }
                        results.Add(start.CloneNav());
                        found = true;
                    }
                    else
                    {
                        foreach (var subscript in matchingSubscripts) {
                            var matchingSubscriptNav = start.CloneNav();
                            if (!matchingSubscriptNav.TrySetCurrentSubscript(subscript))
                                throw new DataTreeException("Find said subscript matched, but we cannot move the cloned nav to it.");

                            results = results ?? new List<TreeNav>();
                            results.Add(matchingSubscriptNav);
                            found = true;
                        }
                    }
                    if (found && shallow) {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary> Find all nodes that match the criteria </summary>
        public static List<TreeNav> FindDown(TreeNav nav, string tnl, bool partialPath, bool singleNode) {
            // Plain dotted paths are matched segment by segment; anything else goes through the
            // full evaluator, and only node results are kept, so scalar results and non-node list
            // entries are dropped.
            if (IsSimplePath(tnl)) {
                return FindPathDown(nav, tnl, partialPath, singleNode);
            }

            var result = nav.Evaluate(tnl);
            List<TreeNav> navs = new List<TreeNav>();
            if (result is TnlResultNode) {
                navs.Add(result.AsNode);
            }
            else if (result is TnlResultList) {
                foreach (var r in result.AsList) {
                    if (r is TnlResultNode) {
                        navs.Add(r.AsNode);
                    }
                }
            }
            return navs;
        }

        /// <summary> Find all nodes that match the criteria </summary>
        public static List<TreeNav> FindPathDown(TreeNav nav, string path, bool partialPath, bool singleNode) {

            // search holds the navs produced by the previous segment; each pass consumes one
            // segment with its leading dots, and TryFind appends every hit into findList, which
            // becomes the next search.
            int index = 0;
            List<TreeNav> search = new List<TreeNav>(new TreeNav[] { nav });
            do {
                // Leading dots choose the flags: none or one finds the first match only; two dots,
                // when singleNode is false, keep every match at the nearest level; three dots also
                // clear Shallow so matches below other matches are found. For "a...b", segment "a"
                // runs with Shallow|SingleNode and "b" with neither.
                ETnlFindFlags flags = ETnlFindFlags.Shallow | ETnlFindFlags.SingleNode;
                if (partialPath) {
                    flags |= ETnlFindFlags.Partial;
                }

                if (path[index] == '.') {
                    flags |= ETnlFindFlags.SingleNode;
                    ++index;
                    if (index < path.Length && path[index] == '.') {
                        if (!singleNode) {
                            flags &= ~ETnlFindFlags.SingleNode;
                        }
                        ++index;
                        if (index < path.Length && path[index] == '.') {
                            if (!singleNode) {
                                flags &= ~ETnlFindFlags.Shallow;
                            }
                            ++index;
                        }
                    }
                }
                // When the previous segment found nothing, findList stayed null, so the method
                // returns null here rather than an empty list; it also returns null when the last
                // segment finds nothing.
                if (search == null || search.Count == 0) {
                    return search;
                }

                TnlFindMatcherName match = ParseFindMatcher(path, ref index);
                List<TreeNav> findList = null;
                foreach (var foundNav in search) {
                    TryFind(foundNav, match, flags, ref findList);
                }
                search = findList;
            }
            while (index < path.Length);
            return search;
        }

        /// <summary> Find node that matches the name </summary>
        public static TreeNav FindUp(TreeNav nav, string path) {
            int index = 0;

            // The path must be exactly one name, optionally subscripted; leftover text after it is
            // rejected.
            TnlFindMatcherName matcher = ParseFindMatcher(path, ref index);
            if (matcher == null || index < path.Length) {
                throw new DataTreeException("Invalid path.  Expected valid node name.");
            }

            TreeNav start = nav.CloneNav();
            while (start.MoveToParent()) {
                IndexList matchingSubscripts;
                if (matcher.EvaluateVertex(start, out matchingSubscripts)) {
                    // Only the first listed subscript is applied; an ancestor matched without a
                    // subscript list is returned as it is positioned.
                    if (matchingSubscripts != null && matchingSubscripts.Count > 0) {
                        if (!start.TrySetCurrentSubscript(matchingSubscripts[0]))
                            throw new DataTreeException("Find said subscript matched, but we cannot move the cloned nav to it.");
                    }
                    return start;
                }
            }
            return null;
        }

        /// <summary> search the tree for the criteria </summary>
        public static List<TreeSearchResult> Search(TreeNav nav, string criteria) {
            // The criteria are whitespace-separated patterns, and a vertex field is reported when
            // any one of them matches it.
            IEnumerable<TnlFindMatcherName> matchers = ParseMatchers(criteria);
            List<TreeSearchResult> results = new List<TreeSearchResult>();

            // Pre-order depth-first walk: each vertex is checked, its next sibling is pushed, and
            // the loop then steps into its first child, so the sibling is popped only after the
            // whole subtree below the current vertex is done.
            Stack<TreeNav> search = new Stack<TreeNav>();
            var depthNav = nav.CloneNav();
            if (depthNav.MoveToFirstChild()) {
                search.Push(depthNav);
            }
            while (search.Count > 0) {
                depthNav = search.Pop();
                do {
                    var navPath = depthNav.GetPath(-1, false);
                    if (AnyMatches(matchers, depthNav.Name)) {
                        results.Add(new TreeSearchResult(navPath + ".^name", depthNav.CloneNav()));
                    }
                    if (AnyMatches(matchers, depthNav.Element)) {
                        results.Add(new TreeSearchResult(navPath + ".^element", depthNav.CloneNav()));
                    }
                    foreach (var tag in depthNav.GetTagsAsKeyValuePairs()) {
                        // The _description tag is reported as ^description and matched on its
                        // value only; every other tag matches on key or value and is reported as
                        // #key.
                        if (tag.Key == "_description") {
                            if (AnyMatches(matchers, tag.Value)) {
                                results.Add(new TreeSearchResult(navPath + ".^description", depthNav.CloneNav()));
                            }
                        } else {
                            bool matched = AnyMatches(matchers, tag.Key) || AnyMatches(matchers, tag.Value);
                            if (matched) {
                                results.Add(new TreeSearchResult(navPath + ".#" + tag.Key, depthNav.CloneNav()));
                            }
                        }
                    }
                    // Values are compared as hex text and are read only when the starting nav has
                    // a current context; the check is on nav, not on depthNav.
                    if (nav.CurrentContext != null) {
                        DataStore value = depthNav.Read();
                        if (value != null && AnyMatches(matchers, value.ToHex())) {
                            results.Add(new TreeSearchResult(navPath + ".^value", depthNav.CloneNav()));
                        }
                    }

                    TreeNav nextSibling = depthNav.CloneNav();
                    if (nextSibling.MoveToNextSiblingVertex()) {
                        search.Push(nextSibling);
                    }
                }
                while (depthNav.MoveToFirstChild());
            }
            return results;
        }

        public static TnlFindMatcherName ParseFindMatcher(string path, ref int index) {
            // i keeps the segment start so the error can point at it after DetermineStringMatch
            // has moved index.
            var i = index;
            var match = TnlFindMatcherName.DetermineStringMatch(path, ref index);
            if (match == null) {
                throw new DataTreeException("Invalid path.  Expected valid node name at position " + i + ".");
            }
            if (index < path.Length && path[index] == '[') {
                IndexList list = ParseSubscripts(path, ref index);
                match = new TnlFindMatcherNameWithSubscripts(match, list);
            }
            return match;
        }

        private static IndexList ParseSubscripts(string path, ref int index) {
            // index enters on '[' and both i and index move to the first character inside. Each
            // pass advances before testing, so the first inner character is never taken as ']' and
            // "[]" ends in the missing-']' error. For "a[5]" the text is "5" and index ends just
            // past ']'.
            int i = index = index + 1;
            int count = 0;
            do {
                ++index;
                ++count;
                if (index >= path.Length) {
                    throw new DataTreeException("Invalid path.  Expected closing ']' at position " + index + ".");
                }
            } while (path[index] != ']');
            ++index;
            string text = path.Substring(i, count);
            // A lone ':' yields a null list without calling the factory; any factory failure is
            // rewrapped with the position of the list text.
            if (text.Length == 1 && text[0] == ':') return null;
            try {
                return IndexListFactory.CreateIndexList(text);
            }
            catch {
                throw new DataTreeException("Invalid path.  Index list is invalid at position " + i + ".");
            }
        }

        private static IEnumerable<TnlFindMatcherName> ParseMatchers(string criteria) {
            List<TnlFindMatcherName> matchers = new List<TnlFindMatcherName>();
            for (int i = 0; i < criteria.Length; ) {
                if (char.IsWhiteSpace(criteria[i])) {
                    ++i;
                    continue;
                }
                int startIndex = i;
                TnlFindMatcherName match = TnlFindMatcherName.DetermineStringMatch(criteria, ref i);
                if (match == null) {
                    throw new DataTreeException("Invalid search criteria.  Expected valid search expression at position " + startIndex + ".");
                }
                matchers.Add(match);
            }
            return matchers;
        }

        private static bool AnyMatches(IEnumerable<TnlFindMatcherName> matchers, string expression) {
            // a vertex without an element (or a tag without a value) has nothing to match
            if (expression == null) return false;
            foreach (var matcher in matchers) {
                if (matcher.Match(expression))
                    return true;
            }
            return false;
        }

        public static String GetHintForTnlFindMiss(TreeNav nav, String tnl) {
            try {
                // Walks the tokens down from nav and explains only the first token that finds
                // nothing; if every token resolves, no hint fits, or anything throws, the generic
                // message is returned.
                foreach (String tnlToken in tnl.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)) {
                    if (nav.Find(tnlToken).Count == 0) {
                        string actualToken;
                        int suppliedIndex;
                        TnlFindLib.SplitId(tnlToken, out actualToken, out suppliedIndex);
                        // A subscripted token whose bare name does resolve points to a subscript
                        // mismatch, so the hint shows that vertex's subscripts.
                        if (suppliedIndex >= 0) {
                            TreeNav actual = nav.FindFirst(actualToken);
                            if (actual != null) {
                                return "Maybe a subscript problem trying to find '" + actual.Path + "' which has " + (actual.Subscripts == null ? "no subscripts?" : "subscripts [" + actual.Subscripts + "]?");
                            }
                        }
                        // Candidates are the current vertex's child names within distance 5,
                        // sorted with each entry's first character being its distance digit.
                        var closestNames = TnlFindLib.GetStringCompareDistances(tnlToken, nav.BindingVertex.GetChildUniqueNames(nav), 5);
                        if (closestNames.Count > 0) {
                            List<string> hiscore = new List<string>();
                            foreach (var scoredName in closestNames) {
                                // Names at distance 2 or less are always kept; farther names are
                                // kept only until more than 8 are listed. Substring(1) strips the
                                // distance prefix.
                                if (scoredName[0] > '2' && hiscore.Count > 8) {
                                    break;
                                }
                                hiscore.Add(scoredName.Substring(1));
                            }
                            if (hiscore.Count > 0) {
                                return "Maybe you were looking for one of these: " + string.Join(", ", hiscore.ToArray());
                            }
                        }
                        break;
                    }
                    // Moves onto the first match of a resolved token so the next token is looked
                    // up beneath it.
                    nav = nav.FindFirst(tnlToken);
                }
            }
            catch { }
            return "(Unable to provide any hints)";
        }


        public static List<string> GetStringCompareDistances(string source, IEnumerable<string> targets, int maxDistance) {
            if (maxDistance > 9) throw new DataTreeTnlException(new ArgumentOutOfRangeException("maxDistance", "Internal Error: DataTree GetStringCompareDistances called with maxDistance > 9"));

            List<string> results = new List<string>();
            foreach (var target in targets) {
                var distance = DamerauLevenshteinDistance(source, target);
                if (distance > maxDistance)
                    continue;

                // Each kept target is stored as its distance in hex followed by the name, for
                // example "1color" for source "colr"; BinarySearch gives the insertion point, so
                // the list stays sorted with the distance prefix leading and exact duplicates are
                // dropped.
                var weightedTarget = distance.ToString("X") + target;
                var index = results.BinarySearch(weightedTarget);
                if (index < 0) {
                    results.Insert(~index, weightedTarget);
                }
            }
            return results;
        }

        /// <summary>
        /// Damerau-Levenshtein distance where insertion, deletion, substitution and transposition
        /// of two characters each cost 1, e.g. "ab" to "ba" is 1; an empty side makes the result
        /// the other string's length.
        /// </summary>
        private static int DamerauLevenshteinDistance(string source, string target)
        {

            if (String.IsNullOrEmpty(source)) {
                if (String.IsNullOrEmpty(target)) return 0;
                return target.Length;
            }
            if (String.IsNullOrEmpty(target)) return source.Length;

            // The matrix is padded by two: row and column 0 hold maxDist, which exceeds any
            // reachable cost so the transposition term never picks them, and row and column 1 hold
            // distances from the empty prefix.
            var distance = new int[source.Length + 2, target.Length + 2];
            int maxDist = source.Length + target.Length;
            distance[0, 0] = maxDist;
            for (int i = 0; i <= source.Length; ++i) { distance[i + 1, 1] = i; distance[i + 1, 0] = maxDist; }
            for (int j = 0; j <= target.Length; ++j) { distance[1, j + 1] = j; distance[0, j + 1] = maxDist; }

            // chars records, for each character, the last source row in which it appeared, 0 while
            // unseen, which is where a transposition could begin.
            var chars = new SortedDictionary<char,int>();
            string all = source + target;
            for(int i = 0; i< all.Length; i++) {
                char c = all[i];
                if (!chars.ContainsKey(c)) chars.Add(c, 0);
            }

            for (int i = 1; i <= source.Length; i++)
            {
                // currentMatch is the last target column in this row whose character equalled
                // source[i-1].
                int currentMatch = 0;
                for (int j = 1; j <= target.Length; j++)
                {
                    int lastDistI = chars[target[j - 1]];
                    int lastMatchJ = currentMatch;
                    if (source[i - 1] == target[j - 1])
                    {
                        distance[i + 1, j + 1] = distance[i, j];
                        currentMatch = j;
                    } else distance[i+1, j+1] = Math.Min(distance[i,j], Math.Min(distance[i+1,j], distance[i,j+1])) + 1;
                    // Transposition: the cost up to the earlier matching pair, plus the characters
                    // skipped between on each side, plus 1 for the swap.
                    distance[i + 1, j + 1] = Math.Min(distance[i + 1, j + 1], distance[lastDistI, lastMatchJ] + (i - lastDistI - 1) + 1 + (j - lastMatchJ - 1));
                }
                chars[source[i - 1]] = i;
            }
            return distance[source.Length+1, target.Length+1];
        }
    }
}

namespace Intel.DAL.Common.DataTree.Tnl {

    /// <summary>
    /// Base for every TNL value: each typed accessor throws TnlBadResultCastException naming the
    /// actual and requested types unless a subclass overrides it, while AsList wraps the result in
    /// a one-element list so callers can iterate any result.
    /// </summary>
    [global::System.Serializable]
    public abstract class TnlResult {

        public abstract ETnlType ResultType { get; }

        public abstract string AsStr { get; }

        public virtual bool? AsBool {
            get {
                throw new TnlBadResultCastException(ResultType, ETnlType.Bool);
            }
        }

        public virtual BitData AsNumber {
            get {
                throw new TnlBadResultCastException(ResultType, ETnlType.Number);
            }
        }

        public virtual TreeNav AsNode {
            get {
                throw new TnlBadResultCastException(ResultType, ETnlType.Node);
            }
        }

        public virtual object AsMethod {
            get {
                throw new TnlBadResultCastException(ResultType, ETnlType.Method);
            }
        }

        public virtual List<TnlResult> AsList {
            get {
                return new List<TnlResult>(new[]{this});
            }
        }

        public abstract object AsObj { get; }

        public override string ToString() {
            return AsStr;
        }
    }
}

namespace Intel.DAL.Common.DataTree.Tnl {

    public class TnlConstants {

        internal const int ShiftCountCompScopeChar = 8;

        internal const string LABEL_LOCATOR_ARGA = "^locatorA";
    }
}

namespace Intel.DAL.Common.DataTree.Tnl {

    public static class Utils {

        public const char CHAR_DOUBLE_QUOTE = '\"';
        public const char CHAR_SINGLE_QUOTE = '\'';

        /// <summary>
        /// Builds a result from a type tag and raw object. Bool with a non-bool object gives the
        /// null singleton; Node, Number and Str use as-casts, so a mismatched object is wrapped as
        /// null. Generic asks TnlResultLib for the concrete type and recurses once, throwing if it
        /// still says Generic to prevent endless recursion.
        /// </summary>
        public static TnlResult CreateResult(ETnlType resultType, object obj) {
            switch (resultType) {
                case ETnlType.Null: return TnlResultNull.Singleton;
                case ETnlType.Bool:
                    bool? boolVal = obj as bool?;
                    if (boolVal == null)
                        return TnlResultNull.Singleton;
                    return new TnlResultBool(boolVal.Value);
                case ETnlType.Node: return new TnlResultNode(obj as TreeNav);
                case ETnlType.Number: return new TnlResultNumber(obj as BitData);
                case ETnlType.Obj: return new TnlResultObj(obj);
                case ETnlType.Str: return new TnlResultStr(obj as String);
                case ETnlType.List: return TnlResultLib.CreateTnlResultList(obj as System.Collections.IList);
                case ETnlType.Range: return obj as TnlIndexRange;
                case ETnlType.Method: return new TnlResultMethod(obj as TnlOperation);
                case ETnlType.Generic:
                    var transformedResultType = TnlResultLib.GetTnlType(obj);
                    if (transformedResultType == ETnlType.Generic) throw new DataTreeTnlException("Internal Error: infinite loop generic casting problem");
                    return CreateResult(transformedResultType, obj);
            }
            throw new DataTreeTnlException("Internal Error: unsupported resultType", new ArgumentOutOfRangeException("resultType"));
        }

        /// <summary> Extract a string as specified by the parameters </summary>
        /// <param name="str">string containing quotes</param>
        /// <param name="index">the current index within the string.  Assumes str[index] is single or double quote</param>
        /// <returns>string between the opening quote and its matching closing quote</returns>
        public static string GetQuotedString(string str, ref int index) {
            // testVal is a bit stack of open quote levels, 1 for symA and 0 for symB, with the
            // opening symA as its bottom bit; a quote closes the top level when it is the same
            // kind and opens a new one otherwise. For "a'b'c" in double quotes, the first ' pushes
            // (testVal 2, depth 2), the second pops, and the final double quote closes depth 1.
            UInt32 testVal = 1;
            int depth = 1;
            char symA = str[index];
            char symB = (symA == CHAR_DOUBLE_QUOTE ? CHAR_SINGLE_QUOTE : CHAR_DOUBLE_QUOTE);
            ++index;
            int startIndex = index;
            for (; index < str.Length; ++index) {
                char curSym = str[index];
                if (curSym == symA) {
                    if ((testVal & 0x01) == 0x01) {
                        testVal >>= 1;
                        --depth;
                        if (depth <= 0)
                            break;
                    }
                    else {
                        testVal <<= 1;
                        testVal |= 1;
                        ++depth;
                    }
                }
                else if (curSym == symB) {
                    if ((testVal & 0x01) == 0x00) {
                        testVal >>= 1;
                        --depth;
                    }
                    else {
                        testVal <<= 1;
                        ++depth;
                    }
                }
            }

            // depth above 0 means the text ran out before the opening quote was closed; on success
            // index is left just past the closing quote.
            if (depth == 0) {
                var retVal = str.Substring(startIndex, index - startIndex);
                ++index;
                return retVal;
            }
            throw new DataTreeTnlException("Invalid nesting of quotes in string.");
        }

        /// <summary>
        /// Lexes the text into tokens and compiles them into an operation that TreeNav.Evaluate can
        /// run.
        /// </summary>
        public static TnlOperation CompileTnlString(string tnl) {
            TnlLexer lexer = new TnlLexer();
            TnlCompiler compiler = new TnlCompiler();

            TnlToken rawLex = lexer.Lex(tnl);
            return compiler.Compile(rawLex);
        }
    }
}
