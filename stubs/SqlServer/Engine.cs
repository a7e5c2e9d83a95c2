// Выполнение T-SQL: переменные, управление, процедуры и функции; запросы уходят в SQLite.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public sealed class Variable { public SqlType Type; public object Value; }

public sealed class Scope
{
    readonly Dictionary<string, Variable> vars = new(StringComparer.OrdinalIgnoreCase);
    public object ReturnValue;
    public bool Returned;
    public Variable Find(string name) => vars.TryGetValue(name, out var v) ? v : null;
    public void Declare(string name, SqlType type, object value) => vars[name] = new Variable { Type = type, Value = Values.Cast(value, type) };
}

public sealed class ResultSet
{
    public List<string> Names = new();
    public List<SqlType> Types = new();
    public List<object[]> Rows = new();
}

/// <summary>Общее для всех сеансов: файл базы, процедуры, функции</summary>
public sealed class Engine
{
    public readonly string DbPath;
    public readonly Dictionary<string, CreateProc> Procs = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, CreateFunc> Functions = new(StringComparer.OrdinalIgnoreCase);
    int spid = 50;

    public Engine(string dbPath)
    {
        DbPath = dbPath;
        using var s = OpenSession("sa");
        // The login table starts empty, so CheckLogin accepts no name, sa included, until CREATE
        // LOGIN adds rows; SQL Server has sa built in.
        s.Run("CREATE TABLE sys_logins(name varchar(128) PRIMARY KEY, password varchar(128), uid int)");
    }

    public Session OpenSession(string login) => new Session(this, login, Interlocked.Increment(ref spid));

    /// <summary>Проверка имени и пароля; uid пользователя или null</summary>
    public long? CheckLogin(string name, string password)
    {
        using var s = OpenSession("sa");
        var rs = s.Query("SELECT password, uid FROM sys_logins WHERE name = @p0", new Dictionary<string, object> { ["@p0"] = name });
        if (rs.Rows.Count == 1 && (string)rs.Rows[0][0] == password) return (long)rs.Rows[0][1];
        return null;
    }
}

public sealed class Session : IDisposable
{
    public readonly Engine Engine;
    public readonly SqliteConnection Db;
    public readonly string Login;
    public readonly int Spid;
    public long RowCount;
    public long Uid = 1;
    List<ResultSet> sink;
    int tranDepth;

    public Session(Engine engine, string login, int spid)
    {
        Engine = engine; Login = login; Spid = spid;
        Db = new SqliteConnection("Data Source=" + engine.DbPath + ";Default Timeout=30");
        Db.Open();
        Run("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;");
        Builtins.Register(this);
        lock (Engine.Functions)
            foreach (var f in Engine.Functions.Values)
                if (f.Body != null) RegisterUdf(f);
    }

    public void Dispose() => Db.Dispose();

    public void Run(string sql, Dictionary<string, object> pars = null)
    {
        using var cmd = Command(sql, pars);
        RowCount = Wrap(cmd.ExecuteNonQuery);
    }

    SqliteCommand Command(string sql, Dictionary<string, object> pars)
    {
        var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        if (pars != null)
            foreach (var kv in pars) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
        return cmd;
    }

    static T Wrap<T>(Func<T> f)
    {
        try { return f(); }
        catch (SqliteException ex)
        {
            if (ex.InnerException is SqlError inner) throw inner;
            string m = ex.Message;
            int i = m.IndexOf("no such table: ", StringComparison.Ordinal);
            if (i >= 0) throw new SqlError(208, $"Invalid object name '{m.Substring(i + 15).Trim('\'', '.')}'.");
            i = m.IndexOf("no such column: ", StringComparison.Ordinal);
            if (i >= 0) throw new SqlError(207, $"Invalid column name '{m.Substring(i + 16).Trim('\'', '.')}'.");
            throw new SqlError(50000, m.Replace("SQLite Error", "Error"));
        }
    }

    public ResultSet Query(string sql, Dictionary<string, object> pars)
    {
        using var cmd = Command(sql, pars);
        return Wrap(() =>
        {
            var rs = new ResultSet();
            using var r = cmd.ExecuteReader();
            var decl = new string[r.FieldCount];
            for (int i = 0; i < r.FieldCount; i++)
            {
                rs.Names.Add(r.GetName(i));
                decl[i] = r.GetDataTypeName(i);
            }
            while (r.Read())
            {
                var row = new object[r.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rs.Rows.Add(row);
            }
            for (int i = 0; i < decl.Length; i++) rs.Types.Add(TypeFromDecl(decl[i], rs, i));
            return rs;
        });
    }

    /// <summary>Тип T-SQL по объявленному типу столбца SQLite или null</summary>
    public static SqlType FromDecl(string decl)
    {
        string d = (decl ?? "").ToLowerInvariant();
        int paren = d.IndexOf('(');
        var type = FromDeclName(paren < 0 ? d.Trim() : d.Substring(0, paren).Trim());
        if (type?.Name == "decimal" && paren >= 0 && d.IndexOf(',') > paren)
            type.Scale = int.Parse(d.Substring(d.IndexOf(',') + 1).TrimEnd(')', ' '));
        return type;
    }

    static SqlType FromDeclName(string d)
    {
        if (d is "datetext") return SqlType.Of("datetime");
        if (d is "guidtext") return SqlType.Of("uniqueidentifier");
        if (d is "int" or "smallint" or "tinyint") return SqlType.Of("int");
        if (d is "bigint") return SqlType.Of("bigint");
        if (d is "bit") return SqlType.Of("bit");
        if (d is "decimal" or "numeric" or "money" or "smallmoney" or "decreal") return SqlType.Of("decimal", 38, -1);
        if (d is "float" or "real") return SqlType.Of("float");
        if (d.Contains("char") || d.Contains("text") && d != "text") return SqlType.Of("nvarchar");
        return null;
    }

    readonly Dictionary<string, SqlType> columnTypes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Тип столбца таблицы (по схеме SQLite) или null</summary>
    public SqlType ColumnType(string table, string column)
    {
        string key = table + "." + column;
        if (columnTypes.TryGetValue(key, out var t)) return t;
        var rs = Query("SELECT type FROM pragma_table_info(@p0) WHERE name = @p1 COLLATE NOCASE", new Dictionary<string, object> { ["@p0"] = table, ["@p1"] = column });
        t = rs.Rows.Count > 0 ? FromDecl((string)rs.Rows[0][0]) : null;
        if (!table.StartsWith('#')) columnTypes[key] = t;
        return t;
    }

    static SqlType TypeFromDecl(string decl, ResultSet rs, int col)
    {
        var known = FromDeclName((decl ?? "").ToLowerInvariant());
        if (known != null) return known;
        // тип по значениям
        bool anyLong = false, anyDouble = false, anyText = false, big = false;
        foreach (var row in rs.Rows)
            switch (row[col])
            {
                case long l: anyLong = true; big |= l is > int.MaxValue or < int.MinValue; break;
                case double: anyDouble = true; break;
                case null: break;
                default: anyText = true; break;
            }
        if (anyText) return SqlType.Of("nvarchar");
        if (anyDouble) return SqlType.Of("float");
        if (anyLong) return SqlType.Of(big ? "bigint" : "int");
        return SqlType.Of("int");
    }

    // ---------------- выполнение пакета ----------------

    /// <summary>Выполнить пакет; наборы результатов складываются в results (и при ошибке тоже)</summary>
    public void ExecuteBatch(string sql, List<ResultSet> results, string paramDecl = null, List<(string Name, object Value)> pars = null)
    {
        sink = results;
        var stmts = new Parser(sql).ParseBatch();
        var scope = new Scope();
        // параметры sp_executesql: объявление "@p тип, ..." и значения
        if (!string.IsNullOrWhiteSpace(paramDecl))
            foreach (var st in new Parser("DECLARE " + paramDecl).ParseBatch()) Exec(st, scope);
        foreach (var (name, value) in pars ?? new())
            Assign(scope, name, value);
        foreach (var st in stmts)
        {
            Exec(st, scope);
            if (scope.Returned) break;
        }
    }

    public object Eval(Expr e, Scope scope)
    {
        var tr = new Translator(this, scope);
        string sql = "SELECT " + tr.Expr(e);
        var rs = Query(sql, tr.Params);
        return rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
    }

    void Assign(Scope scope, string name, object value)
    {
        var v = scope.Find(name) ?? throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        v.Value = Values.Cast(value, v.Type);
    }

    public void Exec(Stmt st, Scope scope)
    {
        switch (st)
        {
            case Noop: return;
            case Block b:
                foreach (var x in b.Body)
                {
                    Exec(x, scope);
                    if (scope.Returned) return;
                }
                return;
            case Declare d:
                foreach (var (name, type, init) in d.Vars)
                    scope.Declare(name, type, init == null ? null : Eval(init, scope));
                return;
            case SetVar sv:
                {
                    var val = Eval(sv.Op == "=" ? sv.E : new Binary { Op = sv.Op.Substring(0, 1), L = new VarRef { Name = sv.Name }, R = sv.E }, scope);
                    Assign(scope, sv.Name, val);
                    return;
                }
            case Select q: ExecSelect(q, scope); return;
            case If i:
                if (Values.Truth(Eval(new Case { Whens = { (i.Cond, new Lit { Value = 1L }) }, Else = new Lit { Value = 0L } }, scope)))
                    Exec(i.Then, scope);
                else if (i.Else != null) Exec(i.Else, scope);
                return;
            case While w:
                // The loop stops silently after 1,000,000 iterations, as if the condition had
                // turned false; SQL Server has no such cap.
                for (int guard = 0; guard < 1000000; guard++)
                {
                    if (!Values.Truth(Eval(new Case { Whens = { (w.Cond, new Lit { Value = 1L }) }, Else = new Lit { Value = 0L } }, scope))) return;
                    Exec(w.Body, scope);
                    if (scope.Returned) return;
                }
                return;
            case Return r:
                scope.ReturnValue = r.E == null ? null : Eval(r.E, scope);
                scope.Returned = true;
                return;
            case Insert ins: ExecInsert(ins, scope); return;
            case Update u:
                {
                    var tr = new Translator(this, scope);
                    var sql = new StringBuilder("UPDATE ").Append(Translator.TableName(u.Table)).Append(" SET ");
                    sql.Append(string.Join(", ", u.Sets.Select(x => Translator.Q(x.Col) + " = " + tr.Expr(x.E))));
                    if (u.Where != null) sql.Append(" WHERE ").Append(tr.Expr(u.Where));
                    Run(sql.ToString(), tr.Params);
                    return;
                }
            case Delete del:
                {
                    var tr = new Translator(this, scope);
                    Run("DELETE FROM " + Translator.TableName(del.Table) + (del.Where != null ? " WHERE " + tr.Expr(del.Where) : ""), tr.Params);
                    return;
                }
            case CreateTable ct: ExecCreateTable(ct, scope); return;
            case DropTable dt:
                Run("DROP TABLE " + (dt.IfExists ? "IF EXISTS " : "") + Translator.TableName(dt.Name));
                return;
            case Exec ex: ExecProc(ex, scope); return;
            case CreateProc cp:
                lock (Engine.Procs) Engine.Procs[cp.Name] = cp;
                return;
            case CreateFunc cf:
                lock (Engine.Functions) Engine.Functions[cf.Name] = cf;
                if (cf.Body != null) RegisterUdf(cf);
                return;
            case CreateLogin cl:
                Run("INSERT INTO sys_logins(name, password, uid) SELECT @p0, @p1, 5 + count(*) FROM sys_logins",
                    new Dictionary<string, object> { ["@p0"] = cl.Name, ["@p1"] = cl.Password });
                return;
            case Tran t:
                // Here a COMMIT or ROLLBACK with no open transaction is ignored, while SQL Server
                // raises an error for it. Nested BEGINs only count depth, and ROLLBACK at any
                // depth undoes everything back to the outermost BEGIN, as it does on SQL Server.
                if (t.Kind == "BEGIN") { if (tranDepth++ == 0) Run("SAVEPOINT tsql_tran"); }
                else if (tranDepth > 0)
                {
                    tranDepth = t.Kind == "COMMIT" ? tranDepth - 1 : 0;
                    if (t.Kind == "ROLLBACK") Run("ROLLBACK TO tsql_tran; RELEASE tsql_tran");
                    else if (tranDepth == 0) Run("RELEASE tsql_tran");
                }
                return;
            case Raise re:
                throw new SqlError(50000, Values.ToText(Eval(re.Message, scope)) ?? "");
        }
        throw new SqlError(102, "Unsupported statement.");
    }

    void ExecSelect(Select q, Scope scope)
    {
        var tr = new Translator(this, scope);
        bool assign = q.Items.Any(i => i.AssignVar != null);
        string sql = tr.Select(q, true);
        var rs = Query(sql, tr.Params);
        RowCount = rs.Rows.Count;
        if (assign)
        {
            foreach (var row in rs.Rows)
                for (int i = 0; i < q.Items.Count; i++)
                    if (q.Items[i].AssignVar != null) Assign(scope, q.Items[i].AssignVar, row[i]);
            return;
        }
        if (!tr.HasStar)
            for (int i = 0; i < rs.Names.Count; i++)
            {
                rs.Names[i] = tr.ItemNames[i];
                if (tr.ItemTypes[i] != null) rs.Types[i] = tr.ItemTypes[i];
            }
        sink?.Add(rs);
    }

    void ExecInsert(Insert ins, Scope scope)
    {
        var tr = new Translator(this, scope);
        string head = "INSERT INTO " + Translator.TableName(ins.Table) + (ins.Cols != null ? " (" + string.Join(", ", ins.Cols.Select(Translator.Q)) + ")" : "");
        if (ins.Values != null)
            Run(head + " VALUES " + string.Join(", ", ins.Values.Select(r => "(" + string.Join(", ", r.Select(tr.Expr)) + ")")), tr.Params);
        else
            Run(head + " " + tr.Select(ins.Query, false), tr.Params);
    }

    // даты - текстом, десятичные - с вещественной привязкой (иначе целое значение делится нацело), строки без учета регистра
    static string SqliteType(SqlType t) =>
        t.IsDate ? "DATETEXT" : t.Name == "uniqueidentifier" ? "GUIDTEXT COLLATE NOCASE" : t.IsString ? t + " COLLATE NOCASE" :
        t.IsDecimal ? "DECREAL(18," + t.DecimalScale + ")" : t.ToString();

    void ExecCreateTable(CreateTable ct, Scope scope)
    {
        var tr = new Translator(this, scope);
        var cols = new List<string>();
        foreach (var c in ct.Cols)
        {
            string def = Translator.Q(c.Name) + " " + (c.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : SqliteType(c.Type));
            if (!c.Identity && c.PrimaryKey) def += " PRIMARY KEY";
            if (c.NotNull && !c.Identity) def += " NOT NULL";
            if (c.Default != null) def += " DEFAULT (" + tr.Expr(c.Default) + ")";
            cols.Add(def);
        }
        // Only the last part of a multi-part name is used, so a database or schema prefix is
        // dropped here, unlike SQL Server. A leading # makes a SQLite TEMP table, which only this
        // connection can see.
        string name = ct.Name[^1], temp = name.StartsWith('#') ? "TEMP " : "";
        Run("CREATE " + temp + "TABLE " + Translator.Q(name) + " (" + string.Join(", ", cols) + ")", tr.Params);
        // десятичное значение хранится с числом знаков своего столбца, как на SQL Server
        var round = ct.Cols.Where(c => !c.Identity && c.Type.IsDecimal)
            .Select(c => Translator.Q(c.Name) + " = round(" + Translator.Q(c.Name) + ", " + c.Type.DecimalScale + ")").ToList();
        // Decimal columns are stored as SQLite floating-point values and are rounded to the
        // column's scale by triggers after each insert or update. SQL Server stores them as exact
        // decimals, so arithmetic on them here is binary floating point.
        if (round.Count > 0)
            foreach (var ev in new[] { "INSERT", "UPDATE" })
                Run("CREATE " + temp + "TRIGGER " + Translator.Q(name + "_round_" + ev) + " AFTER " + ev + " ON " + Translator.Q(name) +
                    " BEGIN UPDATE " + Translator.Q(name) + " SET " + string.Join(", ", round) + " WHERE rowid = NEW.rowid; END");
    }

    // ---------------- процедуры ----------------

    void ExecProc(Exec ex, Scope scope)
    {
        if (ex.Dynamic != null)
        {
            string text = Values.ToText(Eval(ex.Dynamic, scope)) ?? "";
            RunNested(text, new Scope());
            return;
        }
        if (ex.Proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            ExecSql(ex, scope);
            return;
        }
        CreateProc proc;
        lock (Engine.Procs)
            if (!Engine.Procs.TryGetValue(ex.Proc, out proc))
                throw new SqlError(2812, $"Could not find stored procedure '{ex.Proc}'.");
        var inner = new Scope();
        BindArgs(proc.Name, proc.Params, ex.Args, scope, inner);
        try { Exec(proc.Body, inner); }
        catch (SqlError e) when (e.Proc == "") { e.Proc = proc.Name; throw; }
        CopyOutputs(proc.Params, ex.Args, scope, inner);
        if (ex.ReturnVar != null) Assign(scope, ex.ReturnVar, inner.ReturnValue ?? 0L);
    }

    void BindArgs(string name, List<Param> pars, List<ExecArg> args, Scope caller, Scope inner)
    {
        var given = new Dictionary<string, ExecArg>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Count; i++)
        {
            if (args[i].Name != null) given[args[i].Name] = args[i];
            else if (i < pars.Count) given[pars[i].Name] = args[i];
            else throw new SqlError(8144, $"Procedure or function {name} has too many arguments specified.");
        }
        foreach (var pa in pars)
        {
            object val;
            if (given.TryGetValue(pa.Name, out var a) && a.Value != null) val = Eval(a.Value, caller);
            else if (pa.Default != null) val = Eval(pa.Default, inner);
            else if (a != null || pa.Output) val = null;
            else throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{pa.Name}', which was not supplied.");
            inner.Declare(pa.Name, pa.Type, val);
        }
        foreach (var k in given.Keys)
            if (!pars.Any(p => p.Name.Equals(k, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(8145, $"{k} is not a parameter for procedure {name}.");
    }

    void CopyOutputs(List<Param> pars, List<ExecArg> args, Scope caller, Scope inner)
    {
        for (int i = 0; i < args.Count; i++)
        {
            if (!args[i].Output || args[i].Value is not VarRef target) continue;
            var pa = args[i].Name != null ? pars.First(p => p.Name.Equals(args[i].Name, StringComparison.OrdinalIgnoreCase)) : pars[i];
            Assign(caller, target.Name, inner.Find(pa.Name).Value);
        }
    }

    /// <summary>exec sp_executesql @stmt, N'@p int OUTPUT, ...', @p = value OUTPUT, ...</summary>
    void ExecSql(Exec ex, Scope scope)
    {
        if (ex.Args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
        string text = Values.ToText(Eval(ex.Args[0].Value, scope)) ?? "";
        var pars = new List<Param>();
        if (ex.Args.Count > 1)
        {
            string def = Values.ToText(Eval(ex.Args[1].Value, scope)) ?? "";
            if (def.Trim() != "")
            {
                var pp = new Parser("CREATE PROCEDURE x " + def + " AS RETURN");
                pars = ((CreateProc)pp.ParseBatch()[0]).Params;
            }
        }
        var rest = ex.Args.Skip(2).ToList();
        var inner = new Scope();
        BindArgs("sp_executesql", pars, rest, scope, inner);
        RunNested(text, inner);
        CopyOutputs(pars, rest, scope, inner);
    }

    void RunNested(string text, Scope inner)
    {
        foreach (var st in new Parser(text).ParseBatch())
        {
            Exec(st, inner);
            if (inner.Returned) break;
        }
    }

    // ---------------- функции пользователя ----------------

    void RegisterUdf(CreateFunc f)
    {
        Db.CreateFunction<object>("udf_" + f.Name.ToLowerInvariant(), (object[] args) => CallUdf(f, args), false);
    }

    object CallUdf(CreateFunc f, object[] args)
    {
        var inner = new Scope();
        for (int i = 0; i < f.Params.Count; i++)
        {
            object v = i < args.Length ? args[i] : (f.Params[i].Default != null ? Eval(f.Params[i].Default, inner) : null);
            inner.Declare(f.Params[i].Name, f.Params[i].Type, v is DBNull ? null : v);
        }
        var saved = sink;
        long savedCount = RowCount;
        sink = null;
        try { Exec(f.Body, inner); }
        finally { sink = saved; RowCount = savedCount; }
        return Values.Cast(inner.ReturnValue, f.Returns) ?? DBNull.Value;
    }
}
