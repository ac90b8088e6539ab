// Stand-in for SQL Server, which cannot be had here: speaks just enough TDS 7.4 for Mono's SqlClient
// and runs each T-SQL batch, turned into SQLite, on one in-memory SQLite database.
// Usage: SqlServerStandIn <port> [file.sql ...]   (files are split on GO lines and run before it listens)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

record Result(string[] Names, List<object?[]>? Rows, int Count);

static class Program
{
    static readonly SqliteConnection Db = new("Data Source=:memory:");
    static readonly Dictionary<string, (string[] Parms, string Body)> Procs = new(StringComparer.OrdinalIgnoreCase);

    static void Main(string[] args)
    {
        Db.Open();
        foreach (var file in args.Skip(1))
            foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                Run(batch, new List<Result>());
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    // ---- TDS ----

    static void Serve(TcpClient client)
    {
        using var s = client.GetStream();
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage(s);
                var o = new MemoryStream();
                if (type == 0x12)
                {
                    // PRELOGIN: VERSION at 11, ENCRYPTION (not supported) at 17
                    o.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
                }
                else if (type == 0x10)
                {
                    // The login is accepted without looking at the user name or password it
                    // carries, unlike SQL Server, which checks them.
                    var name = Encoding.Unicode.GetBytes("SqlServerStandIn");
                    o.WriteByte(0xAD);
                    Le(o, 1 + 4 + 1 + name.Length + 4, 2);
                    o.Write(new byte[] { 1, 0x74, 0, 0, 0x04, (byte)(name.Length / 2) });
                    o.Write(name);
                    o.Write(new byte[] { 15, 0, 0, 0 });
                    Done(o, 0, 0, 0);
                }
                else if (type == 0x01)
                {
                    int headers = BitConverter.ToInt32(data, 0);
                    Batch(o, Encoding.Unicode.GetString(data, headers, data.Length - headers));
                }
                else
                {
                    // Any other message type, an RPC request included, gets only an empty DONE
                    // where SQL Server would run it; an attention gets the attention flag.
                    Done(o, type == 0x06 ? 0x20 : 0, 0, 0);
                }
                WriteMessage(s, o.ToArray());
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    static (byte, byte[]) ReadMessage(Stream s)
    {
        var data = new MemoryStream();
        var head = new byte[8];
        while (true)
        {
            s.ReadExactly(head);
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            s.ReadExactly(body);
            data.Write(body);
            if ((head[1] & 0x01) != 0)
                return (head[0], data.ToArray());
        }
    }

    static void WriteMessage(Stream s, byte[] data)
    {
        const int size = 4096 - 8;
        byte id = 1;
        for (int at = 0; at == 0 || at < data.Length; at += size, id++)
        {
            int n = Math.Min(size, data.Length - at);
            bool last = at + n >= data.Length;
            s.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id, 0 });
            s.Write(data, at, n);
        }
    }

    static void Batch(MemoryStream o, string sql)
    {
        var results = new List<Result>();
        string? error = null;
        try { Run(sql, results); }
        catch (Exception e) { error = Regex.Replace(e.Message, @"^SQLite Error \d+: '(.*)'\.$", "$1", RegexOptions.Singleline); }
        for (int r = 0; r < results.Count; r++)
        {
            var res = results[r];
            int status = 0x10 | (r < results.Count - 1 || error != null ? 0x01 : 0);
            if (res.Rows == null)
            {
                Done(o, status, 0, res.Count);
                continue;
            }
            // a column's type: bigint when every value is an integer, float when every one is a number, else nvarchar
            var types = new byte[res.Names.Length];
            for (int c = 0; c < types.Length; c++)
            {
                var values = res.Rows.Select(row => row[c]).Where(v => v != null).ToList();
                types[c] = values.Count > 0 && values.All(v => v is long) ? (byte)0x26
                    : values.Count > 0 && values.All(v => v is long || v is double) ? (byte)0x6D : (byte)0xE7;
            }
            o.WriteByte(0x81);
            Le(o, types.Length, 2);
            for (int c = 0; c < types.Length; c++)
            {
                Le(o, 0, 4);
                Le(o, 1, 2);
                o.WriteByte(types[c]);
                if (types[c] == 0xE7)
                    o.Write(new byte[] { 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                else
                    o.WriteByte(8);
                var name = res.Names[c].Length > 128 ? res.Names[c].Substring(0, 128) : res.Names[c];
                o.WriteByte((byte)name.Length);
                o.Write(Encoding.Unicode.GetBytes(name));
            }
            foreach (var row in res.Rows)
            {
                o.WriteByte(0xD1);
                for (int c = 0; c < types.Length; c++)
                {
                    var v = row[c];
                    if (types[c] == 0xE7)
                    {
                        var text = v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)!;
                        // Texts longer than 4000 characters are cut, and column types come from
                        // the values rather than from declared types as SQL Server reports them,
                        // so a column of only nulls or with no rows is nvarchar.
                        var bytes = text == null ? null : Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
                        Le(o, bytes == null ? 0xFFFF : bytes.Length, 2);
                        if (bytes != null) o.Write(bytes);
                    }
                    else if (v == null)
                        o.WriteByte(0);
                    else
                    {
                        o.WriteByte(8);
                        o.Write(types[c] == 0x26 ? BitConverter.GetBytes((long)v) : BitConverter.GetBytes(Convert.ToDouble(v)));
                    }
                }
            }
            Done(o, status, 0xC1, res.Rows.Count);
        }
        if (error != null)
        {
            var msg = Encoding.Unicode.GetBytes(error);
            o.WriteByte(0xAA);
            Le(o, 4 + 1 + 1 + 2 + msg.Length + 1 + 1 + 4, 2);
            Le(o, 50000, 4);
            o.Write(new byte[] { 1, 16 });
            Le(o, error.Length, 2);
            o.Write(msg);
            o.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
            Done(o, 0x02, 0, 0);
        }
        else if (results.Count == 0)
            Done(o, 0, 0, 0);
    }

    static void Done(MemoryStream o, int status, int command, long rows)
    {
        o.WriteByte(0xFD);
        Le(o, status, 2);
        Le(o, command, 2);
        Le(o, rows, 8);
    }

    static void Le(MemoryStream o, long value, int bytes)
    {
        for (int i = 0; i < bytes; i++)
            o.WriteByte((byte)(value >> (8 * i)));
    }

    // ---- T-SQL on SQLite ----

    static readonly Regex Token = new(@"N?'(?:[^']|'')*'|\[[^\]]*\]|--[^\n]*|/\*.*?\*/|\s+|[@#]?\w+|<>|<=|>=|!=|.", RegexOptions.Singleline);
    static readonly string[] ListEnd = { "from", "where", "group", "order", "having", "union", "except", "intersect" };

    static void Run(string batch, List<Result> results, Dictionary<string, object?>? parms = null)
    {
        lock (Db)
        {
            var t = Token.Matches(batch).Select(m => m.Value.StartsWith("--") || m.Value.StartsWith("/*") ? " " : m.Value).ToList();
            var m = Regex.Match(string.Concat(t), @"^\s*create\s+proc(?:edure)?\s+([\w\[\]\.]+)(.*?)\s+as\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // kept as it is; its body runs on exec
                Procs[m.Groups[1].Value.Replace("[", "").Replace("]", "")] =
                    (Regex.Matches(m.Groups[2].Value, @"@\w+").Select(p => p.Value).ToArray(), m.Groups[3].Value);
                // A create procedure for a name already kept replaces it silently, where SQL
                // Server fails because the object exists.
                results.Add(new Result(Array.Empty<string>(), null, 0));
                return;
            }
            foreach (var (s, e) in Statements(t))
                Execute(t, s, e, results, parms);
        }
    }

    // statements end at ';', before a top-level insert, update, delete, create, drop or exec, and
    // before a top-level select that does not belong to the statement (union, view, insert ... select)
    static List<(int, int)> Statements(List<string> t)
    {
        var list = new List<(int, int)>();
        int start = 0, depth = 0;
        string first = "", previous = "";
        bool values = false; // an insert has its rows (values, or the select it takes)
        for (int i = 0; i <= t.Count; i++)
        {
            string w = i < t.Count ? t[i].ToLowerInvariant() : ";";
            if (w == "(") depth++;
            if (w == ")") depth--;
            if (w == "values") values = true;
            bool newStatement = depth == 0 && first != "" && (new[] { "insert", "update", "delete", "create", "drop", "exec", "execute" }.Contains(w)
                || (w == "select" && (first != "insert" || values) && !new[] { "union", "all", "except", "intersect", "as" }.Contains(previous)));
            if ((w == ";" && depth == 0) || newStatement)
            {
                if (first != "") list.Add((start, i));
                start = newStatement ? i : i + 1;
                first = newStatement ? w : "";
                values = false;
            }
            else if (first == "" && w.Trim().Length > 0)
                first = w;
            else if (w == "select" && depth == 0)
                values = true;
            if (w.Trim().Length > 0) previous = w;
        }
        return list;
    }

    static void Execute(List<string> t, int s, int e, List<Result> results, Dictionary<string, object?>? parms)
    {
        int i = Next(t, s, e);
        if (t[i].Equals("exec", StringComparison.OrdinalIgnoreCase) || t[i].Equals("execute", StringComparison.OrdinalIgnoreCase))
        {
            int n = Next(t, i + 1, e);
            string name = t[n].Replace("[", "").Replace("]", "");
            if (!Procs.TryGetValue(name, out var proc))
                throw new Exception("Could not find stored procedure '" + name + "'.");
            var values = new Dictionary<string, object?>();
            var args = Split(t, n + 1, e);
            // Arguments are bound to parameters by position only: extra ones are dropped, missing
            // ones stay unbound, and defaults in the procedure's signature are never applied,
            // unlike SQL Server.
            for (int a = 0; a < args.Count && a < proc.Parms.Length; a++)
                values[proc.Parms[a]] = Query("select " + Translate(t, args[a].Item1, args[a].Item2), parms).Rows![0][0];
            Run(proc.Body, results, values);
            return;
        }
        results.Add(Query(Translate(t, s, e), parms));
    }

    static Result Query(string sql, Dictionary<string, object?>? parms)
    {
        using var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var p in parms ?? new())
            cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        if (r.FieldCount == 0)
            return new Result(Array.Empty<string>(), null, r.RecordsAffected);
        var names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
        var rows = new List<object?[]>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).Select(c => r.IsDBNull(c) ? null : r.GetValue(c)).ToArray());
        return new Result(names, rows, rows.Count);
    }

    static int Next(List<string> t, int i, int e)
    {
        while (i < e && t[i].Trim().Length == 0) i++;
        return i;
    }

    static bool Is(List<string> t, int i, int e, string word) => i < e && t[i].Equals(word, StringComparison.OrdinalIgnoreCase);

    // index of the ')' that closes the level i stands in, or e
    static int Close(List<string> t, int i, int e)
    {
        for (int depth = 0; i < e; i++)
        {
            if (t[i] == "(") depth++;
            else if (t[i] == ")" && depth-- == 0) return i;
        }
        return e;
    }

    // the ranges between top-level commas
    static List<(int, int)> Split(List<string> t, int s, int e)
    {
        var parts = new List<(int, int)>();
        for (int i = s, depth = 0; i <= e; i++)
        {
            if (i == e || (t[i] == "," && depth == 0)) { if (Next(t, s, i) < i) parts.Add((s, i)); s = i + 1; }
            else if (t[i] == "(") depth++;
            else if (t[i] == ")") depth--;
        }
        return parts;
    }

    static string Translate(List<string> t, int s, int e)
    {
        var sb = new StringBuilder();
        for (int i = s; i < e; i++)
        {
            string w = t[i].ToLowerInvariant();
            int open = Next(t, i + 1, e);
            if (w == "select")
            {
                // select [distinct] [top N] items ... -> select [distinct] items ... limit N
                int end = Close(t, i, e), j = Next(t, i + 1, end);
                string limit = "";
                sb.Append("select ");
                if (Is(t, j, end, "distinct")) { sb.Append("distinct "); j = Next(t, j + 1, end); }
                if (Is(t, j, end, "top"))
                {
                    int k = Next(t, j + 1, end);
                    if (t[k] == "(") k = Next(t, k + 1, end);
                    limit = " limit " + t[k];
                    j = Next(t, k + 1, end);
                    if (j < end && t[j] == ")") j++;
                }
                int items = j;
                for (int depth = 0; items < end && !(depth == 0 && ListEnd.Contains(t[items].ToLowerInvariant())); items++)
                    depth += t[items] == "(" ? 1 : t[items] == ")" ? -1 : 0;
                sb.Append(string.Join(",", Split(t, j, items).Select(p => Item(t, p.Item1, p.Item2))));
                sb.Append(' ').Append(Translate(t, items, end)).Append(limit);
                i = end - 1;
            }
            else if ((w == "isnull" || w == "convert") && open < e && t[open] == "(")
            {
                int close = Close(t, open + 1, e);
                var args = Split(t, open + 1, close);
                if (w == "isnull")
                {
                    // numeric when the default is a number, so that isnull(i,0) = '0' compares as a number
                    bool number = args.Count == 2 && Regex.IsMatch(Translate(t, args[1].Item1, args[1].Item2).Trim(), @"^-?\d+(\.\d+)?$");
                    sb.Append(number ? "cast(ifnull(" : "ifnull(").Append(Translate(t, open + 1, close)).Append(number ? ") as numeric)" : ")");
                }
                else
                {
                    // convert(varchar(n), x[, style]) -> the first n characters of x
                    var length = Regex.Match(string.Concat(t.Skip(args[0].Item1).Take(args[0].Item2 - args[0].Item1)), @"\d+");
                    // The style argument is ignored and the value's text is simply cut to n
                    // characters, where SQL Server formats dates according to the style.
                    sb.Append("substr(").Append(Translate(t, args[1].Item1, args[1].Item2)).Append(", 1, ").Append(length.Success ? length.Value : "30").Append(')');
                }
                i = close;
            }
            else if (t[i].StartsWith("N'"))
                sb.Append(t[i].Substring(1));
            else
                sb.Append(t[i]);
        }
        return sb.ToString();
    }

    // a select item: alias = expr -> expr as alias
    static string Item(List<string> t, int s, int e)
    {
        int a = Next(t, s, e), eq = Next(t, a + 1, e);
        if (eq < e && t[eq] == "=" && Regex.IsMatch(t[a], @"^(\w+|\[.*\])$"))
            return Translate(t, eq + 1, e) + " as " + t[a];
        return Translate(t, s, e);
    }
}
