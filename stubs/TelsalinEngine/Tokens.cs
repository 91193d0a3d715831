// Stand-in for the APL interpreter engine: reading APL statements into tokens.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelsalinEngine
{
    public enum T { Num, Str, Name, Sys, Prim, LPar, RPar, LBrk, RBrk, Assign, Semi, Diamond }

    public sealed class Tok
    {
        public T Kind;
        public string Text;
        public Arr Value;
        public override string ToString() { return Kind + ":" + Text; }
    }

    public static class Lexer
    {
        public const string Primitives = "+-×÷⌈⌊|*⍟○!?~∧∨⍲⍱<≤=≥>≠≡≢⍴,⍪⌽⊖⍉↑↓⊂⊃⊆∊⍷⍳⍸⍋⍒⊥⊤⍕⍎∪∩⌷⊣⊢/⌿\\⍀¨⍨∘.";

        static bool NameStart(char c) { return char.IsLetter(c) || c == '_' || c == '∆' || c == '⍙'; }
        static bool NameChar(char c) { return NameStart(c) || char.IsDigit(c); }
        static bool NumStart(string s, int i)
        {
            char c = s[i];
            if (char.IsDigit(c) || c == '¯') return true;
            return c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1]);
        }

        static double ReadNumber(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || s[i] == '¯' || s[i] == 'E' || s[i] == 'e'))
            {
                if ((s[i] == 'E' || s[i] == 'e') && !(i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '¯'))) break;
                i++;
            }
            string text = s.Substring(start, i - start).Replace('¯', '-');
            double d;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new AplError(2, "SYNTAX ERROR");
            return d;
        }

        public static List<Tok> Read(string s)
        {
            List<Tok> toks = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '⍝') break;
                if (NumStart(s, i))
                {
                    List<object> nums = new List<object>();
                    while (true)
                    {
                        nums.Add(ReadNumber(s, ref i));
                        int j = i;
                        while (j < s.Length && s[j] == ' ') j++;
                        if (j < s.Length && j > i && NumStart(s, j)) i = j; else break;
                    }
                    toks.Add(new Tok { Kind = T.Num, Text = "", Value = nums.Count == 1 ? Arr.Scalar(nums[0]) : Arr.Vector(nums.ToArray()) });
                    continue;
                }
                if (c == '\'')
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new AplError(2, "SYNTAX ERROR: unpaired quote");
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    string str = sb.ToString();
                    toks.Add(new Tok { Kind = T.Str, Text = str, Value = str.Length == 1 ? Arr.Scalar(str[0]) : Arr.String(str) });
                    continue;
                }
                if (c == '⍬')
                {
                    toks.Add(new Tok { Kind = T.Num, Text = "", Value = Arr.Empty });
                    i++;
                    continue;
                }
                if (c == '⎕')
                {
                    int st = i++;
                    while (i < s.Length && char.IsLetter(s[i])) i++;
                    string sys = s.Substring(st, i - st).ToUpperInvariant();
                    // ⎕THIS.Member: a dotted name that starts with a system name.
                    int end = i;
                    while (end < s.Length && (NameChar(s[end]) || (s[end] == '.' && end + 1 < s.Length && NameStart(s[end + 1])))) end++;
                    toks.Add(new Tok { Kind = end > i ? T.Name : T.Sys, Text = sys + s.Substring(i, end - i) });
                    i = end;
                    continue;
                }
                if (NameStart(c))
                {
                    int st = i;
                    while (i < s.Length && (NameChar(s[i]) || (s[i] == '.' && i + 1 < s.Length && NameStart(s[i + 1])))) i++;
                    toks.Add(new Tok { Kind = T.Name, Text = s.Substring(st, i - st) });
                    continue;
                }
                T kind;
                switch (c)
                {
                    case '(': kind = T.LPar; break;
                    case ')': kind = T.RPar; break;
                    case '[': kind = T.LBrk; break;
                    case ']': kind = T.RBrk; break;
                    case '←': kind = T.Assign; break;
                    case ';': kind = T.Semi; break;
                    case '⋄': kind = T.Diamond; break;
                    default:
                        if (Primitives.IndexOf(c) < 0) throw new AplError(2, "SYNTAX ERROR: " + c);
                        kind = T.Prim;
                        break;
                }
                toks.Add(new Tok { Kind = kind, Text = c.ToString() });
                i++;
            }
            return toks;
        }
    }
}
