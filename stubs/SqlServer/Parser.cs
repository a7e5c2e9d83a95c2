// Разбор T-SQL (то подмножество, что посылают страницы АРМ и что написано в budget.sql).
namespace SqlServerStub;

public sealed class Parser
{
    readonly List<Token> t;
    int p;

    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "FROM","WHERE","GROUP","ORDER","HAVING","UNION","EXCEPT","INTERSECT","INTO","ON","JOIN","INNER","LEFT","RIGHT","FULL","OUTER","CROSS",
        "AND","OR","NOT","AS","SELECT","INSERT","UPDATE","DELETE","SET","DECLARE","IF","ELSE","BEGIN","END","EXEC","EXECUTE","WHILE",
        "RETURN","CREATE","DROP","WITH","WHEN","THEN","CASE","IS","IN","LIKE","BETWEEN","PRINT","COMMIT","ROLLBACK","GO","TRUNCATE",
        "OPTION","FOR","RAISERROR","BREAK","CONTINUE","VALUES","OUTPUT","DEFAULT","NULL","TOP","DISTINCT","ALL","ASC","DESC","BY","ALTER"
    };

    public Parser(string sql) { t = Lexer.Tokenize(sql); }

    Token Cur => t[p];
    Token Peek(int k = 1) => t[Math.Min(p + k, t.Count - 1)];
    bool Is(string w) => Cur.Is(w);
    bool Accept(string w) { if (Is(w)) { p++; return true; } return false; }
    SqlError Syntax() => new SqlError(102, $"Incorrect syntax near '{(Cur.Kind == TokKind.End ? "end of batch" : Cur.Text)}'.");
    void Expect(string w) { if (!Accept(w)) throw Syntax(); }

    string Ident()
    {
        if (Cur.Kind != TokKind.Ident) throw Syntax();
        return t[p++].Text;
    }

    List<string> Name()
    {
        var parts = new List<string> { Ident() };
        while (Is("."))
        {
            p++;
            while (Is(".")) p++;   // db..table
            parts.Add(Ident());
        }
        return parts;
    }

    public List<Stmt> ParseBatch()
    {
        var list = new List<Stmt>();
        while (Cur.Kind != TokKind.End)
        {
            if (Accept(";")) continue;
            list.Add(Statement());
        }
        return list;
    }

    Stmt Statement()
    {
        while (Accept(";")) { }
        if (Cur.Kind != TokKind.Ident) throw Syntax();
        string w = Cur.Text.ToUpperInvariant();
        if (Cur.Quoted) w = "";
        switch (w)
        {
            case "SELECT": return ParseSelect();
            case "BEGIN":
                p++;
                if (Accept("TRAN") || Accept("TRANSACTION")) { if (Cur.Kind == TokKind.Ident && !Reserved.Contains(Cur.Text)) p++; return new Tran { Kind = "BEGIN" }; }
                var b = new Block();
                while (!Is("END")) { if (Cur.Kind == TokKind.End) throw Syntax(); if (Accept(";")) continue; b.Body.Add(Statement()); }
                p++;
                return b;
            case "COMMIT": case "ROLLBACK":
                p++;
                if (Accept("TRAN") || Accept("TRANSACTION") || Accept("WORK")) { if (Cur.Kind == TokKind.Ident && !Reserved.Contains(Cur.Text)) p++; }
                return new Tran { Kind = w };
            case "DECLARE": return ParseDeclare();
            case "SET": return ParseSet();
            case "IF":
                {
                    p++;
                    var s = new If { Cond = Expression() };
                    s.Then = Statement();
                    while (Accept(";")) { }
                    if (Accept("ELSE")) s.Else = Statement();
                    return s;
                }
            // BREAK and CONTINUE have no case in this switch, though they are listed as reserved,
            // so they are not parsed as loop control.
            case "WHILE":
                p++;
                return new While { Cond = Expression(), Body = Statement() };
            case "EXEC": case "EXECUTE": p++; return ParseExec();
            case "INSERT": return ParseInsert();
            case "UPDATE": return ParseUpdate();
            case "DELETE":
                {
                    p++;
                    Accept("FROM");
                    var d = new Delete { Table = Name() };
                    if (Accept("WHERE")) d.Where = Expression();
                    return d;
                }
            case "CREATE": case "ALTER": return ParseCreate();
            case "DROP":
                {
                    p++;
                    // Only DROP TABLE is parsed. DROP PROCEDURE, FUNCTION, VIEW and the rest are
                    // syntax errors here.
                    if (!Accept("TABLE")) throw Syntax();
                    var d = new DropTable();
                    if (Is("IF")) { p++; Expect("EXISTS"); d.IfExists = true; }
                    d.Name = Name();
                    return d;
                }
            case "RETURN":
                p++;
                if (Cur.Kind == TokKind.End || Is(";") || Is("END") || (Cur.Kind == TokKind.Ident && Reserved.Contains(Cur.Text) && !Is("NULL") && !Is("CASE") && !Is("SELECT")))
                    return new Return();
                return new Return { E = Expression() };
            // The PRINT expression is parsed and discarded, so no message reaches the client,
            // unlike in SQL Server.
            case "PRINT": p++; Expression(); return new Noop();
            case "RAISERROR":
                {
                    p++;
                    Expect("(");
                    // Only the message is kept. Severity, state and substitution arguments are
                    // parsed and dropped, and WITH takes one option word where SQL Server allows a
                    // list.
                    var r = new Raise { Message = Expression() };
                    while (Accept(",")) Expression();
                    Expect(")");
                    if (Accept("WITH")) Ident();
                    return r;
                }
            // GO becomes an empty statement. SQL Server itself rejects GO, because only client
            // tools treat it as a batch separator.
            case "GO": p++; return new Noop();
        }
        // вызов процедуры без EXEC: имя и аргументы
        if (Cur.Kind == TokKind.Ident) return ParseExec();
        throw Syntax();
    }

    Stmt ParseDeclare()
    {
        p++;
        var d = new Declare();
        do
        {
            if (Cur.Kind != TokKind.Var) throw Syntax();
            string name = t[p++].Text;
            Accept("AS");
            var type = ParseType();
            Expr init = null;
            if (Accept("=")) init = Expression();
            d.Vars.Add((name, type, init));
        } while (Accept(","));
        return d;
    }

    Stmt ParseSet()
    {
        p++;
        if (Cur.Kind == TokKind.Var)
        {
            var s = new SetVar { Name = t[p++].Text };
            // Only =, += and -= are accepted. SQL Server's *=, /=, %= and bitwise compound forms
            // are syntax errors here.
            if (Cur.Kind == TokKind.Op && (Cur.Text is "=" or "+=" or "-=")) s.Op = t[p++].Text; else throw Syntax();
            s.E = Expression();
            return s;
        }
        // параметры сеанса: SET NOCOUNT ON, SET TRANSACTION ISOLATION LEVEL ..., SET DATEFORMAT dmy
        if (Accept("TRANSACTION"))
        {
            Expect("ISOLATION"); Expect("LEVEL");
            if (Accept("READ")) { p++; } else p++;
            return new Noop();
        }
        Ident();
        while (Accept(",")) Ident();
        if (Cur.Kind != TokKind.End) p++;
        return new Noop();
    }

    /// <summary>Тип после одного слова-заглушки (для tsql_convert)</summary>
    public SqlType ParseTypeAfterName() { p++; return ParseType(); }

    public SqlType ParseType()
    {
        var parts = Name();
        var type = new SqlType { Name = parts[^1].ToLowerInvariant() };
        if (Accept("("))
        {
            if (Accept("MAX")) type.Length = int.MaxValue;
            else
            {
                type.Length = int.Parse(Cur.Text); p++;
                if (Accept(",")) { type.Scale = int.Parse(Cur.Text); p++; }
            }
            Expect(")");
        }
        if (type.Name is "decimal" or "numeric" && type.Length < 0) { type.Length = 18; type.Scale = 0; }
        return type;
    }

    Exec ParseExec()
    {
        var e = new Exec();
        if (Is("("))
        {
            p++;
            e.Dynamic = Expression();
            Expect(")");
            return e;
        }
        if (Cur.Kind == TokKind.Var && Peek().Is("="))
        {
            e.ReturnVar = t[p].Text;
            p += 2;
        }
        if (Cur.Kind == TokKind.Var) { e.Dynamic = new VarRef { Name = t[p++].Text }; return e; }
        e.Proc = Name()[^1];
        if (StatementEnds()) return e;
        do
        {
            var a = new ExecArg();
            if (Cur.Kind == TokKind.Var && Peek().Is("=")) { a.Name = t[p].Text; p += 2; }
            if (Accept("DEFAULT")) a.Value = null;
            else if (Cur.Kind == TokKind.Ident && !Cur.Quoted && !Reserved.Contains(Cur.Text) && !Peek().Is("(") && !Peek().Is("."))
                a.Value = new Lit { Value = t[p++].Text };   // имя без кавычек как строка
            else a.Value = Expression();
            if (Accept("OUTPUT") || Accept("OUT")) a.Output = true;
            e.Args.Add(a);
        } while (Accept(","));
        return e;
    }

    bool StatementEnds() => Cur.Kind == TokKind.End || Is(";") || (Cur.Kind == TokKind.Ident && !Cur.Quoted && Reserved.Contains(Cur.Text) && !Is("NULL") && !Is("DEFAULT"));

    Stmt ParseInsert()
    {
        p++;
        Accept("INTO");
        var ins = new Insert { Table = Name() };
        if (Is("(") && !Peek().Is("SELECT"))
        {
            p++;
            ins.Cols = new List<string>();
            do ins.Cols.Add(Ident()); while (Accept(","));
            Expect(")");
        }
        // Besides VALUES and SELECT, SQL Server also allows INSERT ... EXEC and DEFAULT VALUES.
        // Neither is parsed here.
        if (Accept("VALUES"))
        {
            ins.Values = new List<List<Expr>>();
            do
            {
                Expect("(");
                var row = new List<Expr>();
                do row.Add(Expression()); while (Accept(","));
                Expect(")");
                ins.Values.Add(row);
            } while (Accept(","));
        }
        else if (Is("SELECT") || Is("("))
        {
            bool paren = Accept("(");
            ins.Query = ParseSelect();
            if (paren) Expect(")");
        }
        else throw Syntax();
        return ins;
    }

    Stmt ParseUpdate()
    {
        p++;
        var u = new Update { Table = Name() };
        Expect("SET");
        do
        {
            // Update targets keep only the last part of their name, and an UPDATE ... FROM clause
            // is not parsed.
            var col = Name()[^1];
            Expect("=");
            u.Sets.Add((col, Expression()));
        } while (Accept(","));
        if (Accept("WHERE")) u.Where = Expression();
        return u;
    }

    Stmt ParseCreate()
    {
        p++;
        if (Accept("LOGIN"))
        {
            var l = new CreateLogin { Name = Ident() };
            Expect("WITH"); Expect("PASSWORD"); Expect("=");
            // The password is whatever token follows, with no check that it is a quoted string as
            // SQL Server requires.
            l.Password = t[p++].Text;
            return l;
        }
        if (Accept("TABLE"))
        {
            var c = new CreateTable { Name = Name() };
            Expect("(");
            do
            {
                // A table-level PRIMARY KEY (...) is skipped along with its column list, so no
                // column gets marked as the key.
                if (Accept("PRIMARY")) { Expect("KEY"); Expect("("); while (!Accept(")")) p++; continue; }
                var col = new ColumnDef { Name = Ident(), Type = ParseType() };
                while (true)
                {
                    if (Accept("NOT")) { Expect("NULL"); col.NotNull = true; }
                    else if (Accept("NULL")) { }
                    else if (Accept("PRIMARY")) { Expect("KEY"); col.PrimaryKey = true; }
                    else if (Accept("IDENTITY")) { col.Identity = true; if (Accept("(")) { while (!Accept(")")) p++; } }
                    else if (Accept("DEFAULT")) col.Default = Primary();
                    else break;
                }
                c.Cols.Add(col);
            } while (Accept(","));
            Expect(")");
            return c;
        }
        if (Accept("PROCEDURE") || Accept("PROC"))
        {
            var pr = new CreateProc { Name = Name()[^1] };
            bool paren = Accept("(");
            if (Cur.Kind == TokKind.Var) pr.Params = ParamList();
            if (paren) Expect(")");
            if (Accept("WITH")) Ident();
            Expect("AS");
            pr.Body = new Block();
            while (Cur.Kind != TokKind.End) { if (Accept(";")) continue; pr.Body.Body.Add(Statement()); }
            return pr;
        }
        if (Accept("FUNCTION"))
        {
            var f = new CreateFunc { Name = Name()[^1] };
            Expect("(");
            if (Cur.Kind == TokKind.Var) f.Params = ParamList();
            Expect(")");
            Expect("RETURNS");
            if (Accept("TABLE"))
            {
                Expect("AS"); Expect("RETURN");
                bool paren = Accept("(");
                f.Inline = ParseSelect();
                if (paren) Expect(")");
                return f;
            }
            f.Returns = ParseType();
            Expect("AS");
            f.Body = (Block)Statement();
            return f;
        }
        throw Syntax();
    }

    List<Param> ParamList()
    {
        var list = new List<Param>();
        do
        {
            var pa = new Param { Name = t[p++].Text };
            Accept("AS");
            pa.Type = ParseType();
            if (Accept("=")) pa.Default = Expression();
            if (Accept("OUTPUT") || Accept("OUT")) pa.Output = true;
            list.Add(pa);
        } while (Accept(",") && Cur.Kind == TokKind.Var);
        return list;
    }

    public Select ParseSelect()
    {
        Expect("SELECT");
        var s = new Select();
        if (Accept("DISTINCT")) s.Distinct = true; else Accept("ALL");
        if (Accept("TOP"))
        {
            if (Accept("(")) { s.Top = Expression(); Expect(")"); }
            else s.Top = Primary();
            // PERCENT is accepted but not recorded, so TOP 10 PERCENT gives the same Select as TOP
            // 10.
            Accept("PERCENT");
        }
        do s.Items.Add(SelectItem()); while (Accept(","));
        // SELECT ... INTO has no branch here, so it is not parsed.
        if (Accept("FROM")) s.From = FromList();
        if (Accept("WHERE")) s.Where = Expression();
        if (Is("GROUP")) { p++; Expect("BY"); do s.GroupBy.Add(Expression()); while (Accept(",")); }
        if (Accept("HAVING")) s.Having = Expression();
        // Only UNION and UNION ALL combine selects. EXCEPT and INTERSECT are reserved but not
        // parsed.
        while (Accept("UNION"))
        {
            bool all = Accept("ALL");
            s.Unions.Add((all, ParseSelect()));
        }
        if (Is("ORDER"))
        {
            p++; Expect("BY");
            do
            {
                var e = Expression();
                bool desc = Accept("DESC");
                if (!desc) Accept("ASC");
                s.OrderBy.Add((e, desc));
            } while (Accept(","));
        }
        return s;
    }

    SelectItem SelectItem()
    {
        if (Is("*")) { p++; return new SelectItem { E = new Star() }; }
        if (Cur.Kind == TokKind.Ident && Peek().Is(".") && Peek(2).Is("*")) { var q = Ident(); p += 2; return new SelectItem { E = new Star { Qualifier = q } }; }
        if (Cur.Kind == TokKind.Var && Peek().Is("=")) { var v = t[p].Text; p += 2; return new SelectItem { AssignVar = v, E = Expression() }; }
        if ((Cur.Kind == TokKind.Ident && !Reserved.Contains(Cur.Text) || Cur.Kind == TokKind.Str) && Peek().Is("="))
        {
            var a = t[p].Text; p += 2;
            return new SelectItem { Alias = a, E = Expression() };
        }
        var item = new SelectItem { E = Expression() };
        if (Accept("AS")) item.Alias = t[p++].Text;
        else if ((Cur.Kind == TokKind.Ident && (Cur.Quoted || !Reserved.Contains(Cur.Text))) || Cur.Kind == TokKind.Str) item.Alias = t[p++].Text;
        return item;
    }

    List<FromItem> FromList()
    {
        var list = new List<FromItem>();
        do
        {
            var fi = new FromItem { First = Source() };
            while (true)
            {
                // Only JOIN, INNER JOIN, LEFT, RIGHT or FULL [OUTER] JOIN, and CROSS JOIN are
                // recognised. CROSS APPLY and OUTER APPLY are not.
                string kind;
                if (Accept("JOIN")) kind = "INNER";
                else if (Is("INNER") && Peek().Is("JOIN")) { p += 2; kind = "INNER"; }
                else if ((Is("LEFT") || Is("RIGHT") || Is("FULL")) && (Peek().Is("JOIN") || Peek().Is("OUTER")))
                { kind = t[p++].Text.ToUpperInvariant(); Accept("OUTER"); Expect("JOIN"); }
                else if (Is("CROSS") && Peek().Is("JOIN")) { p += 2; kind = "CROSS"; }
                else break;
                var j = new Join { Kind = kind, Src = Source() };
                if (kind != "CROSS") { Expect("ON"); j.On = Expression(); }
                fi.Joins.Add(j);
            }
            list.Add(fi);
        } while (Accept(","));
        return list;
    }

    Source Source()
    {
        var s = new Source();
        if (Is("("))
        {
            p++;
            s.Sub = ParseSelect();
            Expect(")");
        }
        else
        {
            var name = Name();
            if (Is("("))
            {
                p++;
                var c = new Call { Name = name[^1].ToLowerInvariant(), UserSchema = true };
                if (!Is(")")) do c.Args.Add(Expression()); while (Accept(","));
                Expect(")");
                s.Func = c;
            }
            else s.Table = name;
        }
        if (Accept("AS")) s.Alias = Ident();
        else if (Cur.Kind == TokKind.Ident && (Cur.Quoted || !Reserved.Contains(Cur.Text))) s.Alias = Ident();
        return s;
    }

    // ---------- выражения ----------
    public Expr Expression() => Or();

    Expr Or()
    {
        var l = And();
        while (Accept("OR")) l = new Binary { Op = "OR", L = l, R = And() };
        return l;
    }

    Expr And()
    {
        var l = Not();
        while (Accept("AND")) l = new Binary { Op = "AND", L = l, R = Not() };
        return l;
    }

    Expr Not()
    {
        if (Accept("NOT")) return new Unary { Op = "NOT", E = Not() };
        return Predicate();
    }

    Expr Predicate()
    {
        if (Is("EXISTS")) { p++; Expect("("); var sub = ParseSelect(); Expect(")"); return new Exists { Sub = sub }; }
        var l = Additive();
        while (true)
        {
            if (Cur.Kind == TokKind.Op && Cur.Text is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=" or "!<" or "!>")
            {
                string op = t[p++].Text;
                op = op switch { "!=" => "<>", "!<" => ">=", "!>" => "<=", _ => op };
                l = new Binary { Op = op, L = l, R = Additive() };
                continue;
            }
            bool not = false;
            int save = p;
            if (Is("NOT")) { p++; not = true; }
            // An ESCAPE clause after LIKE is not parsed.
            if (Accept("LIKE")) { l = new Binary { Op = not ? "NOT LIKE" : "LIKE", L = l, R = Additive() }; continue; }
            if (Accept("BETWEEN"))
            {
                var lo = Additive(); Expect("AND");
                l = new Between { E = l, Lo = lo, Hi = Additive(), Not = not };
                continue;
            }
            if (Accept("IN"))
            {
                Expect("(");
                var ie = new InExpr { E = l, Not = not };
                if (Is("SELECT")) ie.Sub = ParseSelect();
                else { ie.Items = new List<Expr>(); do ie.Items.Add(Expression()); while (Accept(",")); }
                Expect(")");
                l = ie;
                continue;
            }
            p = save;
            if (Is("IS"))
            {
                p++;
                bool n = Accept("NOT");
                Expect("NULL");
                l = new IsNullExpr { E = l, Not = n };
                continue;
            }
            return l;
        }
    }

    Expr Additive()
    {
        var l = Multiplicative();
        while (Cur.Kind == TokKind.Op && Cur.Text is "+" or "-" or "&" or "|" or "^")
        {
            string op = t[p++].Text;
            l = new Binary { Op = op, L = l, R = Multiplicative() };
        }
        return l;
    }

    Expr Multiplicative()
    {
        var l = UnaryExpr();
        while (Cur.Kind == TokKind.Op && Cur.Text is "*" or "/" or "%")
        {
            string op = t[p++].Text;
            l = new Binary { Op = op, L = l, R = UnaryExpr() };
        }
        return l;
    }

    Expr UnaryExpr()
    {
        if (Cur.Kind == TokKind.Op && Cur.Text is "-" or "+" or "~")
        {
            string op = t[p++].Text;
            var e = UnaryExpr();
            if (op == "+") return e;
            if (op == "-" && e is Lit { Value: long lv }) return new Lit { Value = -lv };
            if (op == "-" && e is Lit { Value: decimal dv }) return new Lit { Value = -dv };
            return new Unary { Op = op, E = e };
        }
        return Primary();
    }

    Expr Primary()
    {
        var tok = Cur;
        switch (tok.Kind)
        {
            case TokKind.Num:
                p++;
                // Exponent literals such as 1e5 become decimal, where SQL Server types them as
                // float.
                if (tok.Text.Contains('e') || tok.Text.Contains('E')) return new Lit { Value = (decimal)double.Parse(tok.Text, System.Globalization.CultureInfo.InvariantCulture) };
                if (tok.Text.Contains('.')) return new Lit { Value = decimal.Parse(tok.Text, System.Globalization.CultureInfo.InvariantCulture) };
                // Other integer literals become long, while SQL Server types them as int, or as
                // numeric beyond the int range.
                return new Lit { Value = long.Parse(tok.Text) };
            case TokKind.Str: p++; return new Lit { Value = tok.Text };
            case TokKind.Var: p++; return new VarRef { Name = tok.Text };
            case TokKind.Op when tok.Text == "(":
                p++;
                if (Is("SELECT")) { var sub = ParseSelect(); Expect(")"); return new SubQuery { Sub = sub }; }
                var e = Expression();
                Expect(")");
                return e;
            case TokKind.Ident:
                break;
            default:
                throw Syntax();
        }
        if (!tok.Quoted)
        {
            if (Accept("NULL")) return new Lit { Value = null };
            if (Is("CASE")) return ParseCase();
            if (Is("CAST") && Peek().Is("("))
            {
                p += 2;
                var e = Expression(); Expect("AS");
                var ty = ParseType(); Expect(")");
                return new Convert { Type = ty, E = e };
            }
            if (Is("CONVERT") && Peek().Is("("))
            {
                p += 2;
                var ty = ParseType(); Expect(",");
                var c = new Convert { Type = ty, E = Expression() };
                if (Accept(",")) c.Style = Expression();
                Expect(")");
                return c;
            }
        }
        var name = Name();
        if (Is("("))
        {
            p++;
            var call = new Call { Name = name[^1].ToLowerInvariant(), UserSchema = name.Count > 1 };
            if (Is("*")) { p++; call.StarArg = true; }
            else if (!Is(")"))
            {
                if (Accept("DISTINCT")) call.Distinct = true;
                do call.Args.Add(Expression()); while (Accept(","));
            }
            Expect(")");
            return call;
        }
        return new ColRef { Parts = name };
    }

    Expr ParseCase()
    {
        p++;
        var c = new Case();
        if (!Is("WHEN")) c.Operand = Expression();
        while (Accept("WHEN"))
        {
            var w = Expression();
            Expect("THEN");
            c.Whens.Add((w, Expression()));
        }
        if (Accept("ELSE")) c.Else = Expression();
        Expect("END");
        return c;
    }
}
