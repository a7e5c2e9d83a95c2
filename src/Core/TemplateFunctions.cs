/*
 * Spells out ruble amounts and dates in Russian. ЧИСЛОПРОП splits whole rubles into three-digit
 * groups from the lowest up, spells each group with Triad, picks the noun form with Form, and then
 * appends kopecks; ДАТАПРОП formats a date in one of three styles.
 */
using System;

namespace Allabex.Core.Functions
{
    /// <summary>
    /// Функции шаблонов печати: сумма и дата прописью
    /// </summary>
    public class TemplateFunctions
    {
        private static readonly string[] units = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять",
            "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
        private static readonly string[] tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
        private static readonly string[] hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };
        // формы: 1, 2-4, 5-20; род: false - мужской, true - женский
        private static readonly string[][] groups = {
            new string[] { "рубль", "рубля", "рублей" },
            new string[] { "тысяча", "тысячи", "тысяч" },
            new string[] { "миллион", "миллиона", "миллионов" },
            new string[] { "миллиард", "миллиарда", "миллиардов" } };
        private static readonly string[] months = { "января", "февраля", "марта", "апреля", "мая", "июня",
            "июля", "августа", "сентября", "октября", "ноября", "декабря" };

        /// <summary>
        /// Only the last two digits matter: 11 to 19 take the third form, and otherwise the last
        /// digit chooses. For rubles, 21 gives рубль, 22 gives рубля, and 25 and 0 give рублей.
        /// </summary>
        private static string Form(long n, string[] forms)
        {
            n = n % 100;
            if (n >= 11 && n <= 19)
                return forms[2];
            switch (n % 10)
            {
                case 1: return forms[0];
                case 2: case 3: case 4: return forms[1];
                default: return forms[2];
            }
        }

        /// <summary>
        /// Spells 0 to 999, and 0 gives empty text. female switches 1 and 2 to the feminine forms
        /// used for thousands and kopecks, so 221 gives двести двадцать одна.
        /// </summary>
        private static string Triad(int n, bool female)
        {
            string s = hundreds[n / 100];
            n %= 100;
            if (n >= 20)
            {
                s += " " + tens[n / 10];
                n %= 10;
            }
            if (n == 1 && female)
                s += " одна";
            else if (n == 2 && female)
                s += " две";
            else if (n > 0)
                s += " " + units[n];
            return s.Trim();
        }

        /// <summary>
        /// Сумма прописью в рублях и копейках
        /// </summary>
        /// <param name="sum">сумма</param>
        /// <param name="propis">с прописной буквы</param>
        /// <param name="padeg">копейки словами</param>
        /// <param name="equ">без копеек</param>
        public static string ЧИСЛОПРОП(double sum, bool propis, bool padeg, bool equ)
        {
            // The absolute value is rounded to kopecks before it is split, so 1.999 becomes 2
            // rubles 0 kopecks; the sign only adds the word минус.
            decimal value = Math.Round((decimal)Math.Abs(sum), 2);
            long rub = (long)Math.Floor(value);
            int kop = (int)((value - rub) * 100);

            string words = "";
            long rest = rub;
            // Four groups cover rubles up to 999 999 999 999.
            for (int g = 0; g < groups.Length; g++)
            {
                int triad = (int)(rest % 1000);
                rest /= 1000;
                // Zero groups above the units are skipped, but the units group always adds the
                // ruble word, even for zero, so 2000 gives две тысячи рублей.
                if (triad == 0 && g > 0)
                    continue;
                string t = Triad(triad, g == 1);
                words = ((t == "" ? "" : t + " ") + Form(triad, groups[g]) + " " + words).Trim();
            }
            // Zero rubles replaces the text built so far, which is just рублей, with ноль рублей.
            if (rub == 0)
                words = "ноль " + groups[0][2];
            if (sum < 0)
                words = "минус " + words;
            // With padeg, kopecks are spelled in the feminine (одна копейка); otherwise they are
            // two digits, so 5.07 gives пять рублей 07 копеек.
            if (!equ)
                words += " " + (padeg ? (kop == 0 ? "ноль" : Triad(kop, true)) : kop.ToString("00")) + " " + Form(kop, new string[] { "копейка", "копейки", "копеек" });
            if (propis)
                words = char.ToUpper(words[0]) + words.Substring(1);
            return words;
        }

        /// <summary>
        /// Дата прописью
        /// </summary>
        /// <param name="mode">0 - "5 марта 2009 г.", 2 - "05.03.09", 4 - "05.03.2009"</param>
        public static string ДАТАПРОП(DateTime date, int mode)
        {
            // Any mode other than 2 and 4 uses the spelled-out form, with an unpadded day and the
            // month name in the genitive.
            switch (mode)
            {
                case 2:
                    return date.ToString("dd.MM.yy");
                case 4:
                    return date.ToString("dd.MM.yyyy");
                default:
                    return string.Format("{0} {1} {2} г.", date.Day, months[date.Month - 1], date.Year);
            }
        }
    }
}
