// Stand-in for the host program: terms, the built-in functions and a small parser of the
// host's linear expressions.
using System;
using System.Collections.Generic;

namespace SMath.Manager
{
    public enum TermType
    {
        Operand,
        Operator,
        Function,
        Bracket
    }

    public class Term
    {
        public Term(string text, TermType type, int argsCount)
        {
            Text = text;
            Type = type;
            ArgsCount = argsCount;
        }

        public string Text { get; private set; }
        public TermType Type { get; private set; }
        public int ArgsCount { get; private set; }
    }

    public enum OSType
    {
        Windows,
        Linux,
        MacOS
    }

    public static class Functions
    {
        public static string Sin { get { return "sin"; } }
        public static string Cos { get { return "cos"; } }
        public static string Tan { get { return "tan"; } }
        public static string Sqrt { get { return "sqrt"; } }
        public static string Ln { get { return "ln"; } }
        public static string Exp { get { return "exp"; } }
        public static string Log { get { return "log"; } }
        public static string Max { get { return "max"; } }
        public static string Min { get { return "min"; } }
    }

    public static class GlobalProfile
    {
        /// <summary>The system the program runs on, read at run time.</summary>
        public static OSType OS
        {
            get
            {
                switch (Environment.OSVersion.Platform) {
                    case PlatformID.Unix: return OSType.Linux;
                    case PlatformID.MacOSX: return OSType.MacOS;
                    default: return OSType.Windows;
                }
            }
        }

        /// <summary>Built-in functions with their argument counts; -1 takes any count.</summary>
        public static Term[] BuiltInFunctions
        {
            get
            {
                return new[] {
                    new Term(Functions.Sin, TermType.Function, 1),
                    new Term(Functions.Cos, TermType.Function, 1),
                    new Term(Functions.Tan, TermType.Function, 1),
                    new Term(Functions.Sqrt, TermType.Function, 1),
                    new Term(Functions.Ln, TermType.Function, 1),
                    new Term(Functions.Exp, TermType.Function, 1),
                    new Term(Functions.Log, TermType.Function, 1),
                    new Term(Functions.Log, TermType.Function, 2),
                    new Term(Functions.Max, TermType.Function, -1),
                    new Term(Functions.Min, TermType.Function, -1)
                };
            }
        }
    }

    /// <summary>
    /// Turns an expression such as "a+b*2" into its terms in postfix order: a, b, 2, *, +.
    /// </summary>
    public static class TermsConverter
    {
        // Binary operators by level, lowest precedence first; "^" and the unary ones bind tighter.
        private static readonly string[] BinaryLevels = { ":", "=", "<>≤≥≠≡", "&|¤", "+-", "*/†" };
        private const string Prefix = "-¬±∓";
        private static readonly string OperatorChars = string.Concat(BinaryLevels) + Prefix + "^!";

        public static Term[] ToTerms(string expression)
        {
            var parser = new Parser(expression);
            parser.Binary(0);
            char c = parser.Peek();
            if (c == ')')
                throw parser.Error("Unbalanced bracket: ')' has no '('");
            if (c != '\0')
                throw parser.Error(string.Format("Unexpected character '{0}'", c));
            return parser.Terms.ToArray();
        }

        private class Parser
        {
            private readonly string text;
            private int pos;
            public readonly List<Term> Terms = new List<Term>();

            public Parser(string text)
            {
                this.text = text;
            }

            public Exception Error(string message)
            {
                return new FormatException(string.Format("{0} at position {1}.", message, pos + 1));
            }

            /// <summary>The next character past spaces, or '\0' at the end.</summary>
            public char Peek()
            {
                while (pos < text.Length && text[pos] == ' ')
                    pos++;
                return pos < text.Length ? text[pos] : '\0';
            }

            public void Binary(int level)
            {
                if (level == BinaryLevels.Length) {
                    Unary();
                    return;
                }
                Binary(level + 1);
                while (Peek() != '\0' && BinaryLevels[level].IndexOf(text[pos]) >= 0) {
                    char op = text[pos++];
                    Binary(level + 1);
                    Terms.Add(new Term(op.ToString(), TermType.Operator, 2));
                }
            }

            private void Unary()
            {
                char c = Peek();
                if (c != '\0' && Prefix.IndexOf(c) >= 0) {
                    pos++;
                    Unary();
                    Terms.Add(new Term(c.ToString(), TermType.Operator, 1));
                    return;
                }
                Primary();
                while (Peek() == '!') {
                    pos++;
                    Terms.Add(new Term("!", TermType.Operator, 1));
                }
                if (Peek() == '^') {
                    pos++;
                    Unary();
                    Terms.Add(new Term("^", TermType.Operator, 2));
                }
            }

            private void Primary()
            {
                char c = Peek();
                int start = pos;
                if (c == '(') {
                    pos++;
                    Binary(0);
                    Close(start);
                    Terms.Add(new Term("(", TermType.Bracket, 1));
                } else if (c == '"') {
                    int end = text.IndexOf('"', pos + 1);
                    if (end < 0)
                        throw Error("Unclosed text");
                    pos = end + 1;
                    Terms.Add(new Term(text.Substring(start, pos - start), TermType.Operand, 0));
                } else if (char.IsLetterOrDigit(c) || c == '_') {
                    while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.'))
                        pos++;
                    string name = text.Substring(start, pos - start);
                    if (!char.IsLetter(c) || pos == text.Length || text[pos] != '(') {
                        Terms.Add(new Term(name, TermType.Operand, 0));
                        return;
                    }
                    int open = pos++;
                    int count = 0;
                    if (Peek() != ')') {
                        Binary(0);
                        count++;
                        while (Peek() == ',') {
                            pos++;
                            Binary(0);
                            count++;
                        }
                    }
                    Close(open);
                    Terms.Add(new Term(name, TermType.Function, count));
                } else if (c == '\0' || c == ')' || c == ',' || OperatorChars.IndexOf(c) >= 0) {
                    throw Error("Missing operand");
                } else {
                    throw Error(string.Format("Unknown character '{0}'", c));
                }
            }

            private void Close(int open)
            {
                if (Peek() != ')')
                    throw new FormatException(string.Format("Unbalanced bracket: '(' at position {0} is not closed.", open + 1));
                pos++;
            }
        }
    }
}
