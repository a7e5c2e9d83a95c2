// Перевод выражений и запросов T-SQL в SQL для SQLite; переменные становятся параметрами.
using System.Globalization;
using System.Text;

namespace SqlServerStub;

public sealed class Translator
{
    readonly Session s;
    readonly Scope scope;
    readonly Dictionary<string, Expr> inline;   // параметры встроенной табличной функции
    public readonly Dictionary<string, object> Params;
    public List<SqlType> ItemTypes;
    List<FromItem> from;
    public List<string> ItemNames;
    public bool HasStar;

    public Translator(Session s, Scope scope, Dictionary<string, Expr> inline = null, Dictionary<string, object> parameters = null)
    {
        this.s = s; this.scope = scope; this.inline = inline; Params = parameters ?? new();
    }

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    /// <summary>
    /// Only the last part of a multi-part name is kept, so schema and database prefixes are
    /// dropped, unlike SQL Server, which resolves them.
    /// </summary>
    public static string TableName(List<string> parts) => Q(parts[^1]);

    string Param(object value)
    {
        string n = "@p" + Params.Count;
        Params[n] = value;
        return n;
    }

    public string Var(string name)
    {
        if (inline != null && inline.TryGetValue(name, out var arg)) return "(" + Expr(arg) + ")";
        if (name.StartsWith("@@"))
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT": return Param(s.RowCount);
                // These three are always 0 here, whereas SQL Server reports the last error number,
                // the count of open transactions and the result of the last FETCH.
                case "@@ERROR": case "@@TRANCOUNT": case "@@FETCH_STATUS": return "0";
                case "@@IDENTITY": return "last_insert_rowid()";
                case "@@SPID": return Param((long)s.Spid);
                // The server name is a fixed 'localhost' rather than the name of the running
                // instance.
                case "@@SERVERNAME": return "'localhost'";
            }
            throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        }
        var v = scope.Find(name) ?? throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        return Param(v.Value);
    }

    public string Expr(Expr e)
    {
        switch (e)
        {
            case Lit l:
                return l.Value switch
                {
                    null => "NULL",
                    string str => "'" + str.Replace("'", "''") + "'",
                    decimal d => d.ToString(CultureInfo.InvariantCulture),
                    _ => System.Convert.ToString(l.Value, CultureInfo.InvariantCulture)
                };
            case VarRef v: return Var(v.Name);
            case ColRef c:
                return c.Parts.Count == 1 ? Q(c.Parts[0]) : Q(c.Parts[^2]) + "." + Q(c.Parts[^1]);
            case Star st: return st.Qualifier == null ? "*" : Q(st.Qualifier) + ".*";
            case Unary u:
                return u.Op == "NOT" ? "(NOT " + Expr(u.E) + ")" : "(" + u.Op + Expr(u.E) + ")";
            case Binary b:
                if (b.Op == "+") return "tsql_add(" + Expr(b.L) + ", " + Expr(b.R) + ")";
                return "(" + Expr(b.L) + " " + b.Op + " " + Expr(b.R) + ")";
            case IsNullExpr i: return "(" + Expr(i.E) + (i.Not ? " IS NOT NULL)" : " IS NULL)");
            case Between bt: return "(" + Expr(bt.E) + (bt.Not ? " NOT" : "") + " BETWEEN " + Expr(bt.Lo) + " AND " + Expr(bt.Hi) + ")";
            case InExpr ie:
                return "(" + Expr(ie.E) + (ie.Not ? " NOT IN (" : " IN (") +
                    (ie.Sub != null ? Select(ie.Sub, false) : string.Join(", ", ie.Items.Select(Expr))) + "))";
            case Exists ex: return "EXISTS (" + Select(ex.Sub, false) + ")";
            case SubQuery sq: return "(" + Select(sq.Sub, false) + ")";
            case Case cs:
                {
                    var sb = new StringBuilder("CASE");
                    if (cs.Operand != null) sb.Append(' ').Append(Expr(cs.Operand));
                    foreach (var (w, th) in cs.Whens) sb.Append(" WHEN ").Append(Expr(w)).Append(" THEN ").Append(Expr(th));
                    if (cs.Else != null) sb.Append(" ELSE ").Append(Expr(cs.Else));
                    return sb.Append(" END").ToString();
                }
            case Convert cv:
                {
                    // десятичное строкой - с числом знаков своего типа
                    var from = cv.Type.IsString ? TypeOf(cv.E) : null;
                    string v = from is { Name: "decimal", Scale: >= 0 } ? "tsql_decimal_text(" + Expr(cv.E) + ", " + from.Scale + ")" : Expr(cv.E);
                    return "tsql_convert('" + cv.Type + "', " + v + ", " + (cv.Style == null ? "-1" : Expr(cv.Style)) + ")";
                }
            case Call call: return CallSql(call);
        }
        throw new SqlError(102, "Unsupported expression.");
    }

    static string Word(Expr e) => e is ColRef c ? c.Parts[^1].ToLowerInvariant() : e is Lit { Value: string w } ? w.ToLowerInvariant() : "";

    string Args(Call c) => string.Join(", ", c.Args.Select(Expr));

    string CallSql(Call c)
    {
        if (!c.UserSchema || !s.Engine.Functions.ContainsKey(c.Name))
        {
            switch (c.Name)
            {
                case "count": case "count_big":
                    return "count(" + (c.StarArg ? "*" : (c.Distinct ? "DISTINCT " : "") + Args(c)) + ")";
                case "sum": case "min": case "max": case "avg":
                    return c.Name + "(" + (c.Distinct ? "DISTINCT " : "") + Args(c) + ")";
                // ISNULL becomes SQLite's ifnull, which does not convert the replacement to the
                // first argument's type as SQL Server's ISNULL does.
                case "isnull": return "ifnull(" + Args(c) + ")";
                case "coalesce": case "nullif": case "abs": case "upper": case "lower": case "ltrim": case "rtrim": case "replace": case "round":
                    return c.Name + "(" + Args(c) + ")";
                case "right": case "getdate": case "newid": case "user_id": case "suser_sname": case "object_id":
                    return "tsql_" + c.Name + "(" + Args(c) + ")";
                case "year": case "month": case "day":
                    return "tsql_datepart('" + c.Name + "', " + Expr(c.Args[0]) + ")";
                case "datepart":
                    return "tsql_datepart('" + Word(c.Args[0]) + "', " + Expr(c.Args[1]) + ")";
                case "dateadd":
                    return "tsql_dateadd('" + Word(c.Args[0]) + "', " + Expr(c.Args[1]) + ", " + Expr(c.Args[2]) + ")";
            }
            if (!s.Engine.Functions.ContainsKey(c.Name))
                throw new SqlError(195, $"'{c.Name}' is not a recognized built-in function name.");
        }
        if (s.Engine.Functions[c.Name].Inline != null)
            throw new SqlError(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{c.Name}\", or the name is ambiguous.");
        return "\"udf_" + c.Name + "\"(" + Args(c) + ")";
    }

    string SourceSql(Source src)
    {
        string sql;
        if (src.Sub != null) sql = "(" + Select(src.Sub, false) + ")";
        else if (src.Func != null)
        {
            if (!s.Engine.Functions.TryGetValue(src.Func.Name, out var f) || f.Inline == null)
                throw new SqlError(208, $"Invalid object name '{src.Func.Name}'.");
            var map = new Dictionary<string, Expr>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < f.Params.Count; i++)
                map[f.Params[i].Name] = i < src.Func.Args.Count ? src.Func.Args[i] : f.Params[i].Default ?? new Lit();
            sql = "(" + new Translator(s, scope, map, Params).Select(f.Inline, false) + ")";
            return sql + " AS " + Q(src.Alias ?? src.Func.Name);
        }
        else sql = TableName(src.Table);
        return src.Alias != null ? sql + " AS " + Q(src.Alias) : sql;
    }

    public string From(List<FromItem> from)
    {
        var parts = new List<string>();
        foreach (var fi in from)
        {
            var sb = new StringBuilder(SourceSql(fi.First));
            foreach (var j in fi.Joins)
            {
                sb.Append(j.Kind switch { "LEFT" => " LEFT JOIN ", "RIGHT" => " RIGHT JOIN ", "FULL" => " FULL JOIN ", "CROSS" => " CROSS JOIN ", _ => " JOIN " });
                sb.Append(SourceSql(j.Src));
                if (j.On != null) sb.Append(" ON ").Append(Expr(j.On));
            }
            parts.Add(sb.ToString());
        }
        return string.Join(", ", parts);
    }

    /// <summary>SELECT в SQL для SQLite; top - учитывать ли типы и имена столбцов верхнего уровня</summary>
    public string Select(Select q, bool top)
    {
        var sb = new StringBuilder("SELECT ");
        if (q.Distinct) sb.Append("DISTINCT ");
        var outer = from;
        from = q.From;
        if (top) { ItemTypes = new(); ItemNames = new(); }
        for (int i = 0; i < q.Items.Count; i++)
        {
            var it = q.Items[i];
            if (i > 0) sb.Append(", ");
            sb.Append(Expr(it.E));
            if (it.Alias != null) sb.Append(" AS ").Append(Q(it.Alias));
            if (top)
            {
                if (it.E is Star) HasStar = true;
                ItemTypes.Add(it.E is ColRef ? null : TypeOf(it.E));
                ItemNames.Add(it.Alias ?? (it.E is ColRef c ? c.Parts[^1] : ""));
            }
        }
        if (q.From.Count > 0) sb.Append(" FROM ").Append(From(q.From));
        if (q.Where != null) sb.Append(" WHERE ").Append(Expr(q.Where));
        if (q.GroupBy.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", q.GroupBy.Select(Expr)));
        if (q.Having != null) sb.Append(" HAVING ").Append(Expr(q.Having));
        foreach (var (all, u) in q.Unions)
            sb.Append(all ? " UNION ALL " : " UNION ").Append(Select(u, false));
        if (q.OrderBy.Count > 0)
            sb.Append(" ORDER BY ").Append(string.Join(", ", q.OrderBy.Select(o => Expr(o.E) + (o.Desc ? " DESC" : ""))));
        if (q.Top != null) sb.Append(" LIMIT ").Append(Expr(q.Top));
        from = outer;
        return sb.ToString();
    }

    /// <summary>Тип выражения T-SQL, если его можно вывести без данных</summary>
    public SqlType TypeOf(Expr e)
    {
        switch (e)
        {
            case Lit l:
                // Every decimal literal is typed decimal(18,2) whatever its digits, while SQL
                // Server derives precision and scale from the literal itself, so 1.2345 there is
                // decimal(5,4).
                return l.Value switch { long v => SqlType.Of(v is > int.MaxValue or < int.MinValue ? "bigint" : "int"), decimal => SqlType.Of("decimal", 18, 2), string => SqlType.Of("nvarchar"), _ => null };
            case VarRef v:
                if (inline != null && inline.TryGetValue(v.Name, out var a)) return TypeOf(a);
                // Every @@ variable is typed int here, although in SQL Server @@SERVERNAME is
                // nvarchar and @@IDENTITY is numeric.
                return v.Name.StartsWith("@@") ? SqlType.Of("int") : scope.Find(v.Name)?.Type;
            case Convert c: return c.Type;
            case ColRef col when from != null:
                foreach (var fi in from)
                    foreach (var src in fi.Joins.Select(j => j.Src).Prepend(fi.First))
                        if (src.Table != null && (col.Parts.Count == 1 || string.Equals(col.Parts[^2], src.Alias ?? src.Table[^1], StringComparison.OrdinalIgnoreCase)))
                        {
                            var t = s.ColumnType(src.Table[^1], col.Parts[^1]);
                            if (t != null) return t;
                        }
                return null;
            case Case cs: return cs.Whens.Count > 0 ? TypeOf(cs.Whens[0].Then) ?? TypeOf(cs.Else) : null;
            case SubQuery sq when sq.Sub.Items.Count == 1 && sq.Sub.Items[0].E is not ColRef:
                {
                    var outer = from;
                    from = sq.Sub.From;
                    var t = TypeOf(sq.Sub.Items[0].E);
                    from = outer;
                    return t;
                }
            case Binary b when b.Op is "+" or "-" or "*" or "/" or "%":
                {
                    var l = TypeOf(b.L); var r = TypeOf(b.R);
                    if (l == null || r == null) return l ?? r;
                    if (l.IsString || r.IsString) return l.IsString && r.IsString ? SqlType.Of("nvarchar") : (l.IsString ? r : l);
                    foreach (var n in new[] { "float", "decimal", "money", "bigint" })
                        if (l.Name == n || r.Name == n) return l.Name == n ? l : r;
                    return l.IsDate ? l : r.IsDate ? r : l;
                }
            case Binary or Unary { Op: "NOT" } or IsNullExpr or Between or InExpr or Exists: return SqlType.Of("int");
            case Unary u: return TypeOf(u.E);
            case Call c:
                switch (c.Name)
                {
                    case "count": case "year": case "month": case "day": case "datepart": case "user_id": case "object_id": return SqlType.Of("int");
                    case "count_big": return SqlType.Of("bigint");
                    case "getdate": case "dateadd": return SqlType.Of("datetime");
                    case "newid": return SqlType.Of("uniqueidentifier");
                    case "sum": case "min": case "max": case "avg": case "isnull": case "coalesce": case "abs": case "round": case "nullif":
                        return c.Args.Count > 0 ? TypeOf(c.Args[0]) : null;
                    case "right": case "upper": case "lower": case "ltrim": case "rtrim": case "replace": case "suser_sname": return SqlType.Of("nvarchar");
                }
                return s.Engine.Functions.TryGetValue(c.Name, out var f) ? f.Returns : null;
        }
        return null;
    }
}
