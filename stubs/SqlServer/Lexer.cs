// Лексер T-SQL для замены SQL Server.
using System.Text;

namespace SqlServerStub;

public enum TokKind { Ident, Var, Str, Num, Op, End }

public sealed class Token
{
    public TokKind Kind;
    public string Text;      // имя без скобок, значение строки, число или оператор
    public bool Quoted;      // [имя] или "имя"
    public bool Is(string word) => (Kind == TokKind.Ident && !Quoted || Kind == TokKind.Op) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
}

public static class Lexer
{
    public static List<Token> Tokenize(string sql)
    {
        var list = new List<Token>();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2;
                continue;
            }
            int start = i;
            if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
            {
                i++;
                list.Add(new Token { Kind = TokKind.Str, Text = ReadQuoted(sql, ref i, '\'') });
                continue;
            }
            if (c == '\'') { list.Add(new Token { Kind = TokKind.Str, Text = ReadQuoted(sql, ref i, '\'') }); continue; }
            if (c == '[')
            {
                // The name ends at the first ], so the ]] escape that SQL Server accepts inside
                // brackets is not understood.
                int e = sql.IndexOf(']', i + 1);
                if (e < 0) throw new SqlError(102, "Incorrect syntax near '['.");
                list.Add(new Token { Kind = TokKind.Ident, Text = sql.Substring(i + 1, e - i - 1), Quoted = true });
                i = e + 1;
                continue;
            }
            // Double quotes always give an identifier, which SQL Server does only with
            // QUOTED_IDENTIFIER ON.
            if (c == '"') { list.Add(new Token { Kind = TokKind.Ident, Text = ReadQuoted(sql, ref i, '"'), Quoted = true }); continue; }
            if (c == '@')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                list.Add(new Token { Kind = TokKind.Var, Text = sql.Substring(start, i - start) });
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                list.Add(new Token { Kind = TokKind.Ident, Text = sql.Substring(start, i - start) });
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                {
                    i += 2;
                    while (i < n && char.IsDigit(sql[i])) i++;
                }
                list.Add(new Token { Kind = TokKind.Num, Text = sql.Substring(start, i - start) });
                continue;
            }
            string two = i + 1 < n ? sql.Substring(i, 2) : "";
            if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "+=" or "-=")
            {
                list.Add(new Token { Kind = TokKind.Op, Text = two });
                i += 2;
                continue;
            }
            if ("(),.;=<>+-*/%&|^~".IndexOf(c) >= 0)
            {
                list.Add(new Token { Kind = TokKind.Op, Text = c.ToString() });
                i++;
                continue;
            }
            throw new SqlError(102, $"Incorrect syntax near '{c}'.");
        }
        list.Add(new Token { Kind = TokKind.End, Text = "" });
        return list;
    }

    static string ReadQuoted(string sql, ref int i, char q)
    {
        var sb = new StringBuilder();
        i++;
        while (true)
        {
            if (i >= sql.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
            if (sql[i] == q)
            {
                if (i + 1 < sql.Length && sql[i + 1] == q) { sb.Append(q); i += 2; continue; }
                i++;
                return sb.ToString();
            }
            sb.Append(sql[i++]);
        }
    }
}

/// <summary>Ошибка T-SQL: уходит клиенту токеном ERROR (SqlException)</summary>
public sealed class SqlError : Exception
{
    public int Number { get; }
    public string Proc { get; set; } = "";
    public SqlError(int number, string message) : base(message) { Number = number; }
}
