// Значения T-SQL в SQLite: числа (long, double), строки, даты строкой 'YYYYMMDD[ HH:MM:SS.fff]'.
using System.Globalization;

namespace SqlServerStub;

public static class Values
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] DateFormats =
    {
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "dd.MM.yyyy"
    };

    public static bool IsNull(object v) => v == null || v is DBNull;

    public static string DateText(DateTime d) =>
        d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyyMMdd", Inv) : d.ToString(d.Millisecond == 0 ? "yyyyMMdd HH:mm:ss" : "yyyyMMdd HH:mm:ss.fff", Inv);

    public static bool TryDate(object v, out DateTime d)
    {
        d = new DateTime(1900, 1, 1);   // пустая строка - 1900-01-01, как на SQL Server
        if (v is string s)
            return s.Trim() == "" || DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.None, out d);
        if (v is long or double)
        {
            d = d.AddDays(System.Convert.ToDouble(v, Inv));
            return true;
        }
        return false;
    }

    public static DateTime ToDate(object v)
    {
        if (TryDate(v, out var d)) return d;
        throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
    }

    public static bool IsDateText(object v) => v is string s && s.Length >= 8 && s.Length <= 21 && char.IsDigit(s[0]) && TryDate(s, out _) && (s.Length == 8 || s[8] == ' ');

    public static object ToNumber(object v, bool integer, string type)
    {
        switch (v)
        {
            case long l: return integer ? l : (object)(double)l;
            case double d: return integer ? (object)(long)Math.Truncate(d) : d;
            case bool b: return b ? 1L : 0L;
            case string s:
                s = s.Trim();
                if (s == "") return integer ? 0L : 0.0;
                if (integer && long.TryParse(s, NumberStyles.Integer, Inv, out var li)) return li;
                if (double.TryParse(s, NumberStyles.Float, Inv, out var dd))
                {
                    if (integer) throw new SqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type {type}.");
                    return dd;
                }
                throw new SqlError(integer ? 245 : 8114, integer ? $"Conversion failed when converting the varchar value '{s}' to data type {type}." : $"Error converting data type varchar to {type}.");
        }
        throw new SqlError(206, "Operand type clash.");
    }

    public static string ToText(object v, int style = -1)
    {
        switch (v)
        {
            case null: case DBNull: return null;
            case string s:
                if (style >= 0 && IsDateText(s)) return FormatDate(ToDate(s), style);
                return s;
            case long l: return l.ToString(Inv);
            case double d: return d.ToString(d == Math.Floor(d) && Math.Abs(d) < 1e15 ? "0.##" : "0.##########", Inv);
            case byte[] b: return System.Text.Encoding.Unicode.GetString(b);
        }
        return System.Convert.ToString(v, Inv);
    }

    static string FormatDate(DateTime d, int style) => style switch
    {
        112 => d.ToString("yyyyMMdd", Inv),
        104 => d.ToString("dd.MM.yyyy", Inv),
        _ => d.ToString("MMM dd yyyy h:mmtt", Inv)
    };

    /// <summary>Приведение значения к типу T-SQL (CONVERT, присваивание переменной, параметр процедуры)</summary>
    public static object Cast(object v, SqlType type, int style = -1)
    {
        if (IsNull(v)) return null;
        switch (type.Name)
        {
            case "int": case "bigint": case "smallint": case "tinyint": return ToNumber(v, true, type.Name);
            case "bit": return Truth(ToNumber(v is string bs && (bs.Equals("true", StringComparison.OrdinalIgnoreCase) || bs.Equals("false", StringComparison.OrdinalIgnoreCase)) ? (bs.Length == 4 ? 1L : 0L) : v, false, "bit")) ? 1L : 0L;
            case "decimal": case "numeric": case "money": case "smallmoney":
                {
                    // Decimal and money values are held as double and rounded to the type's scale,
                    // so, unlike SQL Server's exact fixed-point decimal, they can carry binary
                    // rounding error, and a value too wide for the precision raises no overflow
                    // error.
                    double d = (double)ToNumber(v, false, type.Name);
                    return Math.Round(d, type.DecimalScale, MidpointRounding.AwayFromZero);
                }
            case "float": case "real": return ToNumber(v, false, type.Name);
            case "datetime": case "smalldatetime": case "date": case "datetime2":
                {
                    var d = ToDate(v);
                    return DateText(type.Name == "date" ? d.Date : d);
                }
            case "uniqueidentifier":
                {
                    var s = ToText(v);
                    if (!Guid.TryParse(s, out var g)) throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
                    return g.ToString().ToUpperInvariant();
                }
            default:
                {
                    var s = ToText(v, style);
                    // A string value cast to a type with no length keeps its full text in this
                    // stub, whereas SQL Server cuts a CAST or CONVERT to varchar with no length at
                    // 30 characters.
                    int len = type.Length < 0 ? (style >= 0 || v is not string ? 30 : int.MaxValue) : type.Length;
                    if (type.Name is "char" or "nchar" && type.Length > 0 && s.Length < len) s = s.PadRight(len);
                    return s.Length > len ? s.Substring(0, len) : s;
                }
        }
    }

    public static bool Truth(object v) => v switch
    {
        long l => l != 0,
        double d => d != 0,
        string s => double.TryParse(s, NumberStyles.Float, Inv, out var x) && x != 0,
        _ => false
    };
}
