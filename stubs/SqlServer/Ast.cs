// Дерево разбора T-SQL для замены SQL Server.
namespace SqlServerStub;

public sealed class SqlType
{
    public string Name = "int";   // в нижнем регистре: int, bigint, bit, decimal, float, datetime, varchar, nvarchar, uniqueidentifier ...
    public int Length = -1;       // -1 - не задана, int.MaxValue - max
    public int Scale = -1;
    public override string ToString() => Name + (Length >= 0 ? "(" + (Length == int.MaxValue ? "max" : Length.ToString()) + (Scale >= 0 ? "," + Scale : "") + ")" : "");
    public bool IsString => Name is "varchar" or "nvarchar" or "char" or "nchar" or "text" or "ntext" or "sysname" or "xml";
    /// <summary>
    /// time and datetimeoffset are not counted as dates, though SQL Server treats them as date and
    /// time types.
    /// </summary>
    public bool IsDate => Name is "datetime" or "smalldatetime" or "date" or "datetime2";
    public bool IsDecimal => Name is "decimal" or "numeric" or "money" or "smallmoney";
    public int DecimalScale => Scale >= 0 ? Scale : 4;   // знаков после точки, с которыми хранится десятичное
    public static SqlType Of(string name, int len = -1, int scale = -1) => new SqlType { Name = name, Length = len, Scale = scale };
}

public abstract class Expr { }
public sealed class Lit : Expr { public object Value; }                       // long, decimal, string, null
public sealed class VarRef : Expr { public string Name; }
public sealed class ColRef : Expr { public List<string> Parts; }
public sealed class Star : Expr { public string Qualifier; }
public sealed class Call : Expr { public string Name; public bool UserSchema; public List<Expr> Args = new(); public bool Distinct; public bool StarArg; }
public sealed class Unary : Expr { public string Op; public Expr E; }
public sealed class Binary : Expr { public string Op; public Expr L, R; }
public sealed class IsNullExpr : Expr { public Expr E; public bool Not; }
public sealed class Between : Expr { public Expr E, Lo, Hi; public bool Not; }
public sealed class InExpr : Expr { public Expr E; public List<Expr> Items; public Select Sub; public bool Not; }
public sealed class Exists : Expr { public Select Sub; }
public sealed class SubQuery : Expr { public Select Sub; }
public sealed class Case : Expr { public Expr Operand; public List<(Expr When, Expr Then)> Whens = new(); public Expr Else; }
public sealed class Convert : Expr { public SqlType Type; public Expr E; public Expr Style; }

public sealed class SelectItem { public Expr E; public string Alias; public string AssignVar; }
public sealed class Source { public List<string> Table; public Select Sub; public Call Func; public string Alias; }
public sealed class Join { public string Kind; public Source Src; public Expr On; }
public sealed class FromItem { public Source First; public List<Join> Joins = new(); }

public abstract class Stmt { }
public sealed class Select : Stmt
{
    public bool Distinct;
    public Expr Top;
    public List<SelectItem> Items = new();
    public List<FromItem> From = new();
    public Expr Where, Having;
    public List<Expr> GroupBy = new();
    public List<(Expr E, bool Desc)> OrderBy = new();
    public List<(bool All, Select S)> Unions = new();
}
public sealed class Block : Stmt { public List<Stmt> Body = new(); }
public sealed class Declare : Stmt { public List<(string Name, SqlType Type, Expr Init)> Vars = new(); }
public sealed class SetVar : Stmt { public string Name; public string Op; public Expr E; }
public sealed class Noop : Stmt { }
public sealed class Insert : Stmt { public List<string> Table; public List<string> Cols; public List<List<Expr>> Values; public Select Query; }
public sealed class Update : Stmt { public List<string> Table; public List<(string Col, Expr E)> Sets = new(); public Expr Where; }
public sealed class Delete : Stmt { public List<string> Table; public Expr Where; }
public sealed class ColumnDef { public string Name; public SqlType Type; public bool NotNull, PrimaryKey, Identity; public Expr Default; }
public sealed class CreateTable : Stmt { public List<string> Name; public List<ColumnDef> Cols = new(); }
public sealed class DropTable : Stmt { public List<string> Name; public bool IfExists; }
public sealed class If : Stmt { public Expr Cond; public Stmt Then, Else; }
public sealed class While : Stmt { public Expr Cond; public Stmt Body; }
public sealed class ExecArg { public string Name; public Expr Value; public bool Output; }
public sealed class Exec : Stmt { public string Proc; public Expr Dynamic; public List<ExecArg> Args = new(); public string ReturnVar; }
public sealed class Return : Stmt { public Expr E; }
public sealed class Param { public string Name; public SqlType Type; public Expr Default; public bool Output; }
public sealed class CreateProc : Stmt { public string Name; public List<Param> Params = new(); public Block Body; }
public sealed class CreateFunc : Stmt { public string Name; public List<Param> Params = new(); public SqlType Returns; public Select Inline; public Block Body; }
public sealed class CreateLogin : Stmt { public string Name; public string Password; }
public sealed class Tran : Stmt { public string Kind; }
public sealed class Raise : Stmt { public Expr Message; }
