// Встроенные функции T-SQL, зарегистрированные в SQLite для каждого сеанса.
using System.Globalization;

namespace SqlServerStub;

public static class Builtins
{
    static object N(object v) => v is DBNull ? null : v;
    static object Out(object v) => v ?? DBNull.Value;

    public static void Register(Session s)
    {
        var db = s.Db;
        db.CreateFunction<object, object, object>("tsql_add", (a, b) => Out(Add(N(a), N(b))));
        db.CreateFunction<string, object, long, object>("tsql_convert", (type, v, style) =>
            Out(Values.Cast(N(v), new Parser("x " + type).ParseTypeAfterName(), (int)style)));
        db.CreateFunction<object, long, object>("tsql_decimal_text", (v, scale) =>
            N(v) == null ? DBNull.Value : System.Convert.ToDecimal(v, CultureInfo.InvariantCulture).ToString("F" + scale, CultureInfo.InvariantCulture));
        db.CreateFunction<object, long, object>("tsql_right", (v, n) =>
        {
            var str = Values.ToText(N(v));
            return str == null ? DBNull.Value : str.Substring(Math.Max(0, str.Length - (int)n));
        });
        db.CreateFunction("tsql_getdate", () => Values.DateText(DateTime.Now));
        db.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        db.CreateFunction("tsql_suser_sname", () => s.Login);
        db.CreateFunction("tsql_user_id", () => s.Uid);
        db.CreateFunction<object, object>("tsql_user_id", name =>
        {
            if (N(name) == null) return DBNull.Value;
            // Names are matched against sys_logins, so a login name yields an id. SQL Server's
            // USER_ID looks up database user names instead.
            var rs = s.Query("SELECT uid FROM sys_logins WHERE name = @p0", new Dictionary<string, object> { ["@p0"] = Values.ToText(name) });
            return rs.Rows.Count > 0 ? rs.Rows[0][0] : DBNull.Value;
        });
        db.CreateFunction<object, object>("tsql_object_id", name => Out(ObjectId(s, Values.ToText(N(name)))));
        db.CreateFunction<string, object, object>("tsql_datepart", (part, d) =>
        {
            if (N(d) == null) return DBNull.Value;
            var x = Values.ToDate(d);
            // weekday counts Sunday as 1 regardless of SET DATEFIRST, unlike SQL Server. week and
            // millisecond raise error 155 here.
            return (long)(Part(part) switch { "year" => x.Year, "month" => x.Month, "day" => x.Day, "hour" => x.Hour, "minute" => x.Minute, "second" => x.Second,
                "dayofyear" => x.DayOfYear, "weekday" => (int)x.DayOfWeek + 1, "quarter" => (x.Month + 2) / 3, _ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.") });
        });
        db.CreateFunction<string, object, object, object>("tsql_dateadd", (part, n, d) =>
        {
            if (N(d) == null || N(n) == null) return DBNull.Value;
            var x = Values.ToDate(d);
            int k = (int)System.Convert.ToDouble(n, CultureInfo.InvariantCulture);
            return Values.DateText(Part(part) switch { "year" => x.AddYears(k), "quarter" => x.AddMonths(3 * k), "month" => x.AddMonths(k), "day" or "dayofyear" or "weekday" => x.AddDays(k),
                "week" => x.AddDays(7 * k), "hour" => x.AddHours(k), "minute" => x.AddMinutes(k), "second" => x.AddSeconds(k), _ => throw new SqlError(155, $"'{part}' is not a recognized datepart option.") });
        });
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dd" or "d" or "day" => "day", "dy" or "y" or "dayofyear" => "dayofyear", "dw" or "weekday" => "weekday", "wk" or "ww" or "week" => "week",
        "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute", "ss" or "s" or "second" => "second", var x => x
    };

    /// <summary>"+" T-SQL: строки складываются, числа суммируются</summary>
    static object Add(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is long la && b is long lb) return la + lb;
        if (a is string && Values.IsDateText(a) && b is not string) return Values.DateText(Values.ToDate(a).AddDays(System.Convert.ToDouble(b, CultureInfo.InvariantCulture)));
        bool integer = a is long && b is string || a is string && b is long;
        var x = Values.ToNumber(a, integer && a is string, "int");
        var y = Values.ToNumber(b, integer && b is string, "int");
        if (x is long lx && y is long ly) return lx + ly;
        // Anything other than two longs ends as a double, so int + decimal gives a float here
        // where SQL Server gives numeric.
        return System.Convert.ToDouble(x, CultureInfo.InvariantCulture) + System.Convert.ToDouble(y, CultureInfo.InvariantCulture);
    }

    static object ObjectId(Session s, string name)
    {
        if (name == null) return null;
        string n = name.Replace("[", "").Replace("]", "");
        n = n.Substring(n.LastIndexOf('.') + 1);
        var pars = new Dictionary<string, object> { ["@p0"] = n };
        var rs = s.Query("SELECT count(*) FROM sqlite_master WHERE name = @p0 COLLATE NOCASE AND type IN ('table','view')" +
                         " UNION ALL SELECT count(*) FROM sqlite_temp_master WHERE name = @p0 COLLATE NOCASE AND type = 'table'", pars);
        bool found = (long)rs.Rows[0][0] + (long)rs.Rows[1][0] > 0;
        lock (s.Engine.Procs) found |= s.Engine.Procs.ContainsKey(n);
        lock (s.Engine.Functions) found |= s.Engine.Functions.ContainsKey(n);
        // The id is a non-negative hash of the lower-cased name, where SQL Server returns the
        // object's stored id.
        return found ? (long)(n.ToLowerInvariant().GetHashCode() & 0x7fffffff) : null;
    }
}
