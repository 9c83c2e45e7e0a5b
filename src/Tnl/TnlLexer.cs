/*
 * Reads TNL text by recursive descent into a TnlToken tree. Lex resets the shared cursor (str and
 * index) and starts Parse at the loosest level. Parse walks down the precedence levels to the
 * unary level. From there, ParseUnary, ParseDot, ParseSlice/ParsePostfix and ParsePrimary read the
 * tightest forms. Every method advances the same index, and every error is built from the lexer's
 * state at the moment of the throw. One instance therefore reads one expression at a time, and Lex
 * must be called again for each new text.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Reads TNL text into the tree of tokens that TnlCompiler compiles. Operators bind by the levels of
    /// ETnlOpPrecedence, tightest first; binary operators are left-associative.
    /// </summary>
    public class TnlLexer
    {
        /// <summary>The text being read; TnlLexerException quotes it.</summary>
        internal string str;

        /// <summary>The position being read; TnlLexerException points at it.</summary>
        internal int index;

        // longest first, so that "||" is not read as "|"
        private static readonly string[] Operators =
            { "||", "&&", "==", "!=", "~=", "<=", ">=", "<<", ">>", "++", "|", "^", "&", "<", ">", "+", "-", "*", ":", ",", ";" };

        /// <summary>
        /// Maps each operator text to its precedence level and token id. Every entry of Operators
        /// has a key here, so the Binary[op] lookups after PeekOperator always find one. Only ','
        /// and ';' sit at the Comma and Semicolon levels, which Parse builds as flat n-ary tokens.
        /// </summary>
        private static readonly Dictionary<string, (ETnlOpPrecedence Level, int Id)> Binary = new Dictionary<string, (ETnlOpPrecedence, int)>
        {
            { "||", (ETnlOpPrecedence.LogOr, TnlParserConstants.LogicalOr) },
            { "&&", (ETnlOpPrecedence.LogAnd, TnlParserConstants.LogicalAnd) },
            { "|", (ETnlOpPrecedence.BwOr, TnlParserConstants.BitwiseOr) },
            { "^", (ETnlOpPrecedence.BwXor, TnlParserConstants.BitwiseXor) },
            { "&", (ETnlOpPrecedence.BwAnd, TnlParserConstants.BitwiseAnd) },
            { "==", (ETnlOpPrecedence.CompEq, TnlParserConstants.CompareStrictEqual) },
            { "!=", (ETnlOpPrecedence.CompEq, TnlParserConstants.CompareStrictNotEqual) },
            { "~=", (ETnlOpPrecedence.CompEq, TnlParserConstants.CompareEqualStr) },
            { "<", (ETnlOpPrecedence.CompRel, TnlParserConstants.CompareLessThan) },
            { "<=", (ETnlOpPrecedence.CompRel, TnlParserConstants.CompareLessThanOrEqual) },
            { ">", (ETnlOpPrecedence.CompRel, TnlParserConstants.CompareGreaterThan) },
            { ">=", (ETnlOpPrecedence.CompRel, TnlParserConstants.CompareGreaterThanOrEqual) },
            { "<<", (ETnlOpPrecedence.BwShift, TnlParserConstants.ShiftLeft) },
            { ">>", (ETnlOpPrecedence.BwShift, TnlParserConstants.ShiftRight) },
            { "++", (ETnlOpPrecedence.Concat, TnlParserConstants.Concat) },
            { "+", (ETnlOpPrecedence.AddSub, TnlParserConstants.Add) },
            { "-", (ETnlOpPrecedence.AddSub, TnlParserConstants.Subtract) },
            { "*", (ETnlOpPrecedence.MulDivMod, TnlParserConstants.Multiply) },
            { ":", (ETnlOpPrecedence.Range, TnlParserConstants.Range) },
            { ",", (ETnlOpPrecedence.Comma, TnlParserConstants.List) },
            { ";", (ETnlOpPrecedence.Semicolon, TnlParserConstants.Semicolon) },
        };

        /// <summary>
        /// Operators that, written right after '[', turn a slice into a locator, so "x[== 3]" gives
        /// a TnlTokenLocator with Equal. "&lt;&lt;" and "&gt;&gt;" are absent, so PeekOperator's
        /// longest match makes "x[&lt;&lt;...]" a slice.
        /// </summary>
        private static readonly Dictionary<string, ETnlCompareOperators> LocatorOps = new Dictionary<string, ETnlCompareOperators>
        {
            { "==", ETnlCompareOperators.Equal },
            { "!=", ETnlCompareOperators.NotEqual },
            { "<=", ETnlCompareOperators.LessOrEqual },
            { ">=", ETnlCompareOperators.GreaterOrEqual },
            { "<", ETnlCompareOperators.LessThan },
            { ">", ETnlCompareOperators.GreaterThan },
        };

        /// <summary>
        /// Words after '^' that produce a TnlTokenCast; ParseKeyword checks them after its fixed
        /// keywords and before the navigator names.
        /// </summary>
        private static readonly Dictionary<string, ETnlType> Casts = new Dictionary<string, ETnlType>
        {
            { "bool", ETnlType.Bool }, { "num", ETnlType.Number }, { "node", ETnlType.Node },
            { "obj", ETnlType.Obj }, { "list", ETnlType.List }, { "range", ETnlType.Range },
        };

        public TnlToken Lex(string tnl)
        {
            // Null, empty or whitespace-only text gives a DataTreeTnlException, not a positioned
            // lexer error.
            if (string.IsNullOrWhiteSpace(tnl))
                throw new DataTreeTnlException("Empty TNL expression");
            // Resetting the cursor lets one instance lex many expressions in turn; all parse
            // methods read and advance these two fields.
            str = tnl;
            index = 0;
            // Parsing stops at the first character no rule can use, so leftovers must be checked
            // afterwards.
            TnlToken root = Parse(ETnlOpPrecedence.Semicolon);
            SkipWhitespace();
            // Leftover text means the parse ended early: "a)" gives "Unbalanced ')'", while "a b"
            // gives "Expected an operator" with index on 'b'.
            if (index < str.Length)
                throw Error(")]}".IndexOf(str[index]) >= 0 ? "Unbalanced '" + str[index] + "'" : "Expected an operator");
            return root;
        }

        /// <summary>
        /// Returns rather than throws, so callers write "throw Error(...)". The exception receives
        /// this lexer, so any correction of index (as in ParseNumber, ParseKeyword and
        /// ParseArguments) is made before the call.
        /// </summary>
        private TnlLexerException Error(string message)
        {
            return new TnlLexerException(this, message);
        }

        private void SkipWhitespace()
        {
            while (index < str.Length && char.IsWhiteSpace(str[index]))
                ++index;
        }

        private bool At(char c)
        {
            // The bounds check makes peeking at the end of the text give false instead of
            // throwing.
            return index < str.Length && str[index] == c;
        }

        private void Expect(char c)
        {
            // Whitespace before the expected character is allowed, so "( a )" is read; on a
            // mismatch, index stays on the offending character for the error.
            SkipWhitespace();
            if (!At(c))
                throw Error("Expected '" + c + "'");
            ++index;
        }

        private static bool IsNameStart(char c)
        {
            // Digits are excluded so that ParsePrimary reads them as numbers. '*' starts a name in
            // operand position but is read as multiply in operator position by PeekOperator.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c == '*' || c == '`';
        }

        private string PeekOperator()
        {
            SkipWhitespace();
            foreach (string op in Operators)
            {
                // A remainder shorter than op compares unequal, so at the end of the text no
                // operator is found.
                if (string.CompareOrdinal(str, index, op, 0, op.Length) != 0)
                    continue;
                // '^' before a letter or '{' starts a keyword, not a xor
                if (op == "^" && index + 1 < str.Length && (char.IsLetter(str[index + 1]) || str[index + 1] == '{'))
                    return null;
                // The first match wins, which with the longest-first order picks "<=" over "<".
                return op;
            }
            return null;
        }

        private TnlToken Parse(ETnlOpPrecedence level)
        {
            // The recursion passes through every level from the given one down to Unary. A level
            // with no operator in Binary just hands its operand through.
            if (level <= ETnlOpPrecedence.Unary)
                return ParseUnary();

            TnlToken left = Parse(level - 1);
            // ',' and ';' gather all items into one flat token instead of nesting pairs.
            bool nary = level == ETnlOpPrecedence.Comma || level == ETnlOpPrecedence.Semicolon;
            List<TnlToken> items = new List<TnlToken> { left };
            string op;
            string separator = null;
            // Only operators of exactly this level are taken; a looser one ends the loop and is
            // consumed by a caller higher in the recursion.
            while ((op = PeekOperator()) != null && Binary[op].Level == level)
            {
                index += op.Length;
                // Binary operators nest to the left: for "a-b-c", left is first Subtract(a,b) and
                // then Subtract(Subtract(a,b),c).
                TnlToken right = Parse(level - 1);
                if (nary)
                {
                    separator = op;
                    items.Add(right);
                }
                else
                    left = new TnlToken(Binary[op].Id, op, left, right);
            }
            // A lone item with no separator comes back as itself, not as a one-item list: "a"
            // gives a, and "a,b,c" gives one List token with three children.
            if (separator != null)
                return new TnlToken(Binary[separator].Id, separator, items.ToArray());
            return left;
        }

        private TnlToken ParseUnary()
        {
            SkipWhitespace();
            // The prefix operators are only '!', '~' and '?'. With no unary minus, "-1" fails with
            // "Expected an operand".
            int id = At('!') ? TnlParserConstants.Not
                   : At('~') ? TnlParserConstants.BitwiseNot
                   : At('?') ? TnlParserConstants.CheckExistence
                   : 0;
            if (id == 0)
                return ParseDot();
            string name = str[index++].ToString();
            // The operand is read by ParseUnary again, so prefixes stack ("!!x" gives
            // Not(Not(x))). They bind looser than dots and postfixes: "!a.b" gives Not(Dot(a,b)).
            return new TnlToken(id, name, ParseUnary());
        }

        private TnlToken ParseDot()
        {
            TnlToken left = ParseSlice();
            SkipWhitespace();
            // Dots chain to the left: "a.b.c" gives Dot(Dot(a,b),c).
            while (At('.'))
            {
                int start = index;
                ETnlDot dot = ReadDot();
                // A plain '.' takes any primary with its postfixes, so "1.5" gives Dot(1, 5)
                // because ParseNumber stops at '.'. '..', '...', '.:' and '.::' must be followed
                // by a node name that carries that dot kind.
                TnlToken right = dot == ETnlDot.None ? ParseSlice() : ParsePostfix(ParseName(dot, str.Substring(start, index - start)));
                // a cast converts the compiler's implied argument, so x.^num casts x's value through $
                if (right.Id == TnlParserConstants.Cast)
                    right = new TnlToken(TnlParserConstants.Dot, ".", new TnlToken(TnlParserConstants.ImpliedArgument, "$"), right);
                left = new TnlToken(TnlParserConstants.Dot, ".", left, right);
                SkipWhitespace();
            }
            return left;
        }

        private ETnlDot ReadDot()
        {
            int dots = 0;
            // Callers are on a '.', so at least one dot is read. At most three are consumed, and
            // with "...." the fourth is left for ParseName, which fails.
            while (At('.') && dots < 3)
            {
                ++index;
                ++dots;
            }
            // The colon forms follow exactly one dot: ".:" is DotColon and ".::" is
            // DotDoubleColon, while "..:" is DoubleDot with the ':' left unread.
            if (dots == 1 && At(':'))
            {
                ++index;
                if (!At(':'))
                    return ETnlDot.DotColon;
                ++index;
                return ETnlDot.DotDoubleColon;
            }
            return dots == 1 ? ETnlDot.None : dots == 2 ? ETnlDot.DoubleDot : ETnlDot.TripleDot;
        }

        private TnlToken ParseSlice()
        {
            // Postfixes bind tighter than dots: "a.b[1]" gives Dot(a, Slicer(1, b)).
            return ParsePostfix(ParsePrimary());
        }

        // x[sel], x[== v] and x(sel)
        private TnlToken ParsePostfix(TnlToken subject)
        {
            // Postfixes chain left to right: "x[1](2)" gives FineTune(2, Slicer(1, x)).
            while (true)
            {
                SkipWhitespace();
                if (At('['))
                {
                    ++index;
                    SkipWhitespace();
                    // PeekOperator skips whitespace, so "x[ == 3]" is a locator too.
                    string op = PeekOperator();
                    if (op != null && LocatorOps.ContainsKey(op))
                    {
                        index += op.Length;
                        // Match and selection are read at the Comma level, so "x[1,2]" selects
                        // with one List token.
                        TnlToken match = Parse(ETnlOpPrecedence.Comma);
                        Expect(']');
                        // Children are ordered match first, then subject; the Slicer and FineTune
                        // tokens keep the same order.
                        subject = new TnlTokenLocator("[" + op + "]", LocatorOps[op], match, subject);
                    }
                    else
                    {
                        TnlToken selection = Parse(ETnlOpPrecedence.Comma);
                        Expect(']');
                        subject = new TnlToken(TnlParserConstants.Slicer, "[]", selection, subject);
                    }
                }
                else if (At('('))
                {
                    // '(' after an operand is a FineTune postfix; in operand position,
                    // ParsePrimary reads '(' as grouping instead.
                    ++index;
                    TnlToken selection = Parse(ETnlOpPrecedence.Comma);
                    Expect(')');
                    subject = new TnlToken(TnlParserConstants.FineTune, "()", selection, subject);
                }
                else
                {
                    return subject;
                }
            }
        }

        private TnlToken ParsePrimary()
        {
            SkipWhitespace();
            // Running out of text where an operand is needed, as in "a+", gives this error.
            if (index >= str.Length)
                throw Error("Expected an operand");
            int start = index;
            char c = str[index];
            switch (c)
            {
                case '(':
                    ++index;
                    // The group yields its inner token directly, with no group token, so "(a)" and
                    // "a" give the same tree; ';' is allowed inside.
                    TnlToken group = Parse(ETnlOpPrecedence.Semicolon);
                    Expect(')');
                    return group;
                case '{':
                    return ParseMethod();
                case Utils.CHAR_DOUBLE_QUOTE:
                case Utils.CHAR_SINGLE_QUOTE:
                    // GetQuotedString moves index past the closing quote. The token's name keeps
                    // the raw quoted text, and its value is the returned string.
                    string s = Utils.GetQuotedString(str, ref index);
                    return new TnlTokenImmStr(str.Substring(start, index - start), s);
                case '^':
                    return ParseKeyword();
                case '$':
                    return ParseLabel();
                case '#':
                    ++index;
                    TnlFindMatcherName tagMatcher = TnlFindMatcherName.DetermineStringMatch(str, ref index);
                    // A null matcher means no tag name could be read after '#'.
                    if (tagMatcher == null)
                        throw Error("Expected a tag name after '#'");
                    return new TnlTokenHash(str.Substring(start, index - start), tagMatcher);
                case '.':
                    // A single leading dot gives ETnlDot.None and ParseName's span starts after
                    // the dots, so ".a" gives the same token as "a".
                    ETnlDot dot = ReadDot();
                    return ParseName(dot, str.Substring(start, index - start));
            }
            if (char.IsDigit(c))
                return ParseNumber();
            if (IsNameStart(c))
                return ParseName(ETnlDot.None, null);
            throw Error("Expected an operand");
        }

        private TnlToken ParseNumber()
        {
            int start = index;
            // Letters and underscores are taken as well, so spellings such as "0x1F" or "1_000"
            // form one span; BitData's constructor decides which spans are valid.
            while (index < str.Length && (char.IsLetterOrDigit(str[index]) || str[index] == '_'))
                ++index;
            string text = str.Substring(start, index - start);
            BitData number;
            try
            {
                number = new BitData(text);
            }
            catch (FormatException)
            {
                // Index is moved back so that the error points at the start of the number.
                index = start;
                throw Error("Bad number '" + text + "'");
            }
            TnlToken token = new TnlTokenImmNumber(text, number);
            // A quote written directly after the number, with no whitespace, makes a sizer rather
            // than a string: "8'x" gives Sizer(8, x).
            if (!At('\''))
                return token;
            // 8'x: x sized to 8 bits
            ++index;
            // The sized operand is read at the Format level, so looser operators end it.
            return new TnlToken(TnlParserConstants.Sizer, "'", token, Parse(ETnlOpPrecedence.Format));
        }

        private TnlToken ParseName(ETnlDot dot, string dotText)
        {
            if (!At('*') && !(index < str.Length && IsNameStart(str[index])))
                throw Error(dotText == null ? "Expected a node name" : "Expected a node name after '" + dotText + "'");
            int start = index;
            TnlFindMatcherName matcher;
            try
            {
                // ParseFindMatcher advances index over the name pattern; its DataTreeException is
                // raised again as a lexer error so that it points into the text.
                matcher = TnlFindLib.ParseFindMatcher(str, ref index);
            }
            catch (DataTreeException ex)
            {
                throw Error(ex.Message);
            }
            string name = str.Substring(start, index - start);
            // '{' must follow the name directly, because At does not skip whitespace. "a{...}"
            // attaches the method as the token's only child, while "a {...}" leaves '{' unread and
            // Lex fails.
            if (At('{'))
                return new TnlTokenNodeName(name, matcher, dot, ParseMethod());
            return new TnlTokenNodeName(name, matcher, dot);
        }

        private TnlToken ParseMethod()
        {
            // Callers are on '{', which is skipped here.
            ++index;
            SkipWhitespace();
            // Both "{}" and "{ }" are rejected.
            if (At('}'))
                throw Error("Empty method body");
            TnlToken body = Parse(ETnlOpPrecedence.Semicolon);
            Expect('}');
            return new TnlToken(TnlParserConstants.MethodDeclaration, "{}", body);
        }

        /// <summary>
        /// Handles three forms: a bare "$" (the implied argument), "$name" (a label lookup) and
        /// "$name=" or "$=" (a label apply).
        /// </summary>
        private TnlToken ParseLabel()
        {
            int start = index++;
            while (index < str.Length && (char.IsLetterOrDigit(str[index]) || str[index] == '_'))
                ++index;
            string label = str.Substring(start + 1, index - start - 1);
            // Only a single '=' written right after the label assigns; "$x==1" stays a comparison
            // of LabelLookup(x) with 1.
            if (At('=') && !(index + 1 < str.Length && str[index + 1] == '='))
            {
                ++index;
                // The value is only a primary: "$x=a+b" gives Add(LabelApply(x, a), b). ParseSlice
                // then attaches any postfix to the apply, so "$x=a[1]" slices the LabelApply. A
                // bare "$=" uses the label "$".
                return new TnlTokenLabelApply(str.Substring(start, index - start), label.Length == 0 ? "$" : label, ParsePrimary());
            }
            // A bare "$" is the implied argument, the same token ParseDot puts before a cast.
            if (label.Length == 0)
                return new TnlToken(TnlParserConstants.ImpliedArgument, "$");
            return new TnlTokenLabelLookup("$" + label, label);
        }

        private TnlToken ParseKeyword()
        {
            int start = index++;
            // Only letters are read, so "^up{" stops at '{', and "^(" or "^{" leaves the word
            // empty.
            while (index < str.Length && char.IsLetter(str[index]))
                ++index;
            string word = str.Substring(start + 1, index - start - 1);
            string text = "^" + word;
            ETnlOperationNavigator navigator;
            switch (word)
            {
                case "true":
                case "false":
                    return new TnlTokenImmBool(text, word == "true");
                case "null":
                    return new TnlToken(TnlParserConstants.ImmNull, text);
                case "str":
                    return new TnlToken(TnlParserConstants.Str, text);
                case "up":
                    // Unlike the argument list of ParseArguments, the '{' must follow ^up with no
                    // whitespace.
                    if (!At('{'))
                        throw Error("Expected '{' after ^up");
                    return new TnlToken(TnlParserConstants.Up, text, ParseMethod());
                case "keep":
                    return ParseArguments(TnlParserConstants.Keep, text, 2);
                case "fold":
                    return ParseArguments(TnlParserConstants.Fold, text, 2);
                case "eval":
                    return ParseArguments(TnlParserConstants.EvalToData, text, 1);
            }
            if (Casts.ContainsKey(word))
                return new TnlTokenCast(text, Casts[word]);
            // The word holds only letters, so only enum names can match, and the match is
            // case-sensitive. The token id is the navigator's numeric value.
            if (word.Length > 0 && Enum.TryParse(word, false, out navigator))
                return new TnlToken((int)navigator, text);
            // Index is moved back so that the error points at the '^'.
            index = start;
            throw Error("Unknown keyword '" + text + "'");
        }

        private TnlToken ParseArguments(int id, string text, int count)
        {
            SkipWhitespace();
            // Whitespace may come between the keyword and '('.
            if (!At('('))
                throw Error("Expected '(' after " + text);
            ++index;
            // Each argument is read at the Range level, with the ',' between arguments consumed by
            // this loop, so the arguments stay separate children instead of merging into one List
            // token.
            List<TnlToken> arguments = new List<TnlToken> { Parse(ETnlOpPrecedence.Range) };
            while (PeekOperator() == ",")
            {
                ++index;
                arguments.Add(Parse(ETnlOpPrecedence.Range));
            }
            Expect(')');
            // The count is checked after ')' is read, and the decrement puts the error on the ')':
            // "^eval(a, b)" gives "^eval expects 1 argument(s)".
            if (arguments.Count != count)
            {
                --index;
                throw Error(text + " expects " + count + " argument(s)");
            }
            return new TnlToken(id, text, arguments.ToArray());
        }
    }
}
