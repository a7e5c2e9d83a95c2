/*
 * Evaluates a small formula language by recursive descent over one string, with the cursor pos
 * shared by every helper. CalculateString parses one Comparison, which calls Sum, which calls
 * Term, and Term calls back into Comparison for brackets and ЕСЛИ arguments, so '=' and '<>' bind
 * looser than '+'. Values are decimal, bool or string, and any text left over after parsing is an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Allabex.Core.Repmaker.Compiler
{
    /// <summary>
    /// Вычисление формулы имени шаблона: строки в кавычках, числа, ИСТИНА/ЛОЖЬ,
    /// сложение строк "+", сравнение "=" и "&lt;&gt;", ЕСЛИ(условие, да, нет), скобки.
    /// </summary>
    public class CalcFormula
    {
        private readonly string text;
        /// <summary>
        /// Index of the next unread character; SkipSpaces, Take and Term only ever move it forward.
        /// </summary>
        private int pos;

        private CalcFormula(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Example: ЕСЛИ(1=1, "a"+"b", "c") parses to the three arguments true, "ab" and "c", and
        /// returns "ab".
        /// </summary>
        public static string CalculateString(object context, string formula)
        {
            CalcFormula f = new CalcFormula(formula.Trim());
            object value = f.Comparison();
            f.SkipSpaces();
            // Leftover text means the formula did not parse as a whole: for "1 2" Term reads 1, no
            // operator follows, and pos stops at 2, so the error reports position 3 (1-based).
            if (f.pos < f.text.Length)
                throw new FormatException(string.Format("Ошибка в формуле '{0}' в позиции {1}", formula, f.pos + 1));
            // A bool result comes out as True or False.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        /// <summary>
        /// Skips spaces, then consumes the token only if the text at pos starts with it, ignoring
        /// case, so "истина" also matches; on a mismatch pos stays just after the skipped spaces.
        /// </summary>
        private bool Take(string token)
        {
            SkipSpaces();
            if (string.Compare(text, pos, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            pos += token.Length;
            return true;
        }

        /// <summary>
        /// Both sides are compared as invariant-culture text, so 1 = "1" is true, while 1.0 = 1 is
        /// false because the decimals print as 1.0 and 1. Only one comparison is taken, so in 1=1=1
        /// the second "=1" is left over and CalculateString rejects it.
        /// </summary>
        private object Comparison()
        {
            object left = Sum();
            if (Take("<>"))
                return !Equals(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(Sum(), CultureInfo.InvariantCulture));
            if (Take("="))
                return Equals(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(Sum(), CultureInfo.InvariantCulture));
            return left;
        }

        /// <summary>
        /// Operands are added from left to right: two decimals give a decimal sum, and any other
        /// pair is joined as text. So 1+2+"x" gives "3x", while "x"+1+2 gives "x12".
        /// </summary>
        private object Sum()
        {
            object left = Term();
            while (Take("+"))
            {
                object right = Term();
                if (left is decimal && right is decimal)
                    left = (decimal)left + (decimal)right;
                else
                    left = Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
            }
            return left;
        }

        private object Term()
        {
            SkipSpaces();
            if (pos >= text.Length)
                throw new FormatException("Неожиданный конец формулы: " + text);
            char c = text[pos];
            // Either quote opens a string that runs to the next quote of the same kind, with no
            // escapes, so a string cannot contain its own quote character.
            if (c == '"' || c == '\'')
            {
                int end = text.IndexOf(c, pos + 1);
                if (end < 0)
                    throw new FormatException("Не закрыта строка в формуле: " + text);
                string s = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return s;
            }
            if (c == '(')
            {
                pos++;
                object v = Comparison();
                if (!Take(")"))
                    throw new FormatException("Нет закрывающей скобки в формуле: " + text);
                return v;
            }
            // Digits and dots are read greedily with no sign, so a leading '-' falls through to
            // the unknown-name error, and 1.2.3 makes decimal.Parse throw.
            if (char.IsDigit(c))
            {
                int start = pos;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                return decimal.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            if (Take("ИСТИНА"))
                return true;
            if (Take("ЛОЖЬ"))
                return false;
            if (Take("ЕСЛИ"))
            {
                List<object> args = Arguments();
                if (args.Count != 3)
                    throw new FormatException("ЕСЛИ ожидает три аргумента: " + text);
                // Arguments has already evaluated both branches, so an error in the branch that is
                // not chosen still fails the formula.
                return IsTrue(args[0]) ? args[1] : args[2];
            }
            throw new FormatException(string.Format("Неизвестное имя в формуле '{0}' в позиции {1}", text, pos + 1));
        }

        /// <summary>
        /// Spaces are allowed before '('. An empty list () returns zero arguments, which ЕСЛИ then
        /// rejects for having fewer than three.
        /// </summary>
        private List<object> Arguments()
        {
            List<object> args = new List<object>();
            if (!Take("("))
                throw new FormatException("Ожидается '(' в формуле: " + text);
            if (Take(")"))
                return args;
            do
                args.Add(Comparison());
            while (Take(","));
            if (!Take(")"))
                throw new FormatException("Нет закрывающей скобки в формуле: " + text);
            return args;
        }

        /// <summary>
        /// false, the number 0 and empty text count as false, and every other value counts as true.
        /// So the string "0" is true while the number 0 is false.
        /// </summary>
        private static bool IsTrue(object v)
        {
            if (v is bool)
                return (bool)v;
            if (v is decimal)
                return (decimal)v != 0;
            return !string.IsNullOrEmpty(Convert.ToString(v));
        }
    }
}
