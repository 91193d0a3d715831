/*
 * Holds the APL characters that generated code is built from, as char constants, plus the
 * control-character codes as ints. Indexed turns such a code into a ⎕UCS expression, and the Write
 * and WriteLine helpers pass characters and strings straight to a TextWriter.
 */
using System;
using System.IO;

namespace TelsalinNet
{
    /// <summary>
    /// The APL characters the code generator writes, by the key that types them, and the
    /// control characters it spells out.
    /// </summary>
    public static class AV
    {
        public const char KBD_SQUOTE = '\'';
        public const char KBD_QUOTE = '"';
        public const char KBD_APOSTROPHE = '⊂';
        public const char KBD_R_LEFT_SQ_BRACKET = '(';
        public const char KBD_R_RIGHT_SQ_BRACKET = ')';
        public const char KBD_COMMA = ',';
        public const char KBD_SEMI = ';';
        public const char KBD_COLON = '⍵';
        public const char KBD_DOWNSTILE = '⋄';
        public const char KBD_DIAMOND = '∇';
        public const char KBD_LAMP = '⍝';
        public const char KBD_QUAD = '⎕';
        public const char KBD_LEFT_ARROW = '←';
        public const char KBD_RHO = '⍴';
        public const char KBD_ZERO = '0';
        public const char KBD_UPTACK = '⊥';
        public const char KBD_AND = '∧';
        public const char KBD_OR = '∨';
        public const char KBD_PLUS = '+';
        public const char KBD_MINUS = '-';
        public const char KBD_TIMES = '×';
        public const char KBD_DIVIDE = '÷';
        public const char KBD_STAR = '|';
        public const char KBD_EQ = '=';
        public const char KBD_LESSTHANGT = '≠';
        public const char KBD_LESSTHAN = '<';
        public const char KBD_LESSTHANEQ = '≤';
        public const char KBD_MORETHAN = '>';
        public const char KBD_GREATERTHANEQ = '≥';
        public const char KBD_L = 'L';
        public const char KBD_N = 'N';
        public const char KBD_U = 'U';

        /// <summary>
        /// These are ints rather than chars so they can go straight into Indexed: Indexed(LF, true)
        /// gives "(⎕UCS 10)".
        /// </summary>
        public const int NUL = 0;
        public const int TAB = 9;
        public const int LF = 10;
        public const int CR = 13;

        /// <summary>
        /// Returns c unchanged; no mapping is applied.
        /// </summary>
        public static char U(char c)
        {
            return c;
        }

        /// <summary>
        /// APL for the character with that code: ⎕UCS n, in parentheses when asked.
        /// </summary>
        public static string Indexed(int code, bool parenthesise)
        {
            // KBD_QUAD is a char, so the + joins it as text: Indexed(13, false) gives "⎕UCS 13".
            string s = KBD_QUAD + "UCS " + code.ToString();
            // APL reads right to left, so in "⎕UCS 10,x" the ⎕UCS would apply to 10,x; the
            // parentheses keep the expression a single value when more text follows it.
            return parenthesise ? "(" + s + ")" : s;
        }

        /// <summary>
        /// The character goes to the writer as is; the WriteLine overloads add the writer's NewLine
        /// after it.
        /// </summary>
        public static void Write(TextWriter w, char c)
        {
            w.Write(c);
        }

        public static void Write(TextWriter w, string s)
        {
            w.Write(s);
        }

        public static void WriteLine(TextWriter w, char c)
        {
            w.WriteLine(c);
        }

        public static void WriteLine(TextWriter w, string s)
        {
            w.WriteLine(s);
        }
    }
}
