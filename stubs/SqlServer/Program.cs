// Замена SQL Server бюджетного комплекса для АРМ руководителя.
// При каждом запуске строит новую базу SQLite из скриптов T-SQL (аргументы) и принимает
// подключения TDS на localhost:1433 (IPv4 и IPv6).
using System.Net;
using System.Net.Sockets;
using SqlServerStub;

// Runs every batch of the argument scripts, split on GO lines, as sa; the first failing batch
// stops the program with exit code 1. Each accepted connection then runs on its own background
// thread.
int port = int.TryParse(Environment.GetEnvironmentVariable("SQLSTUB_PORT"), out var pp) ? pp : 1433;
string dir = Path.Combine(Path.GetTempPath(), "armruk-sqlserver-" + Environment.ProcessId);
Directory.CreateDirectory(dir);
var engine = new Engine(Path.Combine(dir, "budget.db"));
AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(dir, true); } catch { } };

foreach (var script in args)
{
    var text = File.ReadAllText(script);
    var batches = System.Text.RegularExpressions.Regex.Split(text, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    using var s = engine.OpenSession("sa");
    foreach (var batch in batches)
    {
        if (batch.Trim() == "") continue;
        try { s.ExecuteBatch(batch, null); }
        catch (SqlError e)
        {
            Console.Error.WriteLine($"{script}: {e.Message}\n{batch.Trim().Split('\n')[0]}");
            return 1;
        }
    }
}

var listeners = new List<TcpListener> { new(IPAddress.Loopback, port) };
if (Socket.OSSupportsIPv6) listeners.Add(new TcpListener(IPAddress.IPv6Loopback, port));
foreach (var l in listeners) l.Start();
Console.WriteLine($"SQL Server stand-in: localhost:{port}");
var tasks = listeners.Select(l => Task.Run(() =>
{
    while (true)
    {
        var sock = l.AcceptSocket();
        sock.NoDelay = true;
        new Thread(() => new TdsConnection(sock, engine).Run()) { IsBackground = true }.Start();
    }
})).ToArray();
Task.WaitAny(tasks);
return 0;
