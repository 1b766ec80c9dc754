// T-SQL to PostgreSQL for the SQL Server stand-in: splits a batch into statements and rewrites
// what PostgreSQL can't parse. The built-ins that keep their T-SQL names live in tsql.sql.
using System.Text;

static class TSql
{
    public class Statement { public string Sql; }

    enum K { Str, QId, Id, Num, Var, Sym, LP, RP, Comma, Semi }

    class T
    {
        public K k; public string t;
        public T(K k, string t) { this.k = k; this.t = t; }
        public bool Is(string w) => (k == K.Id) && t.Equals(w, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => k == K.QId ? "\"" + t.Replace("\"", "\"\"") + "\"" : t;
    }

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase) { "nolock", "rowlock", "updlock", "readpast", "holdlock", "readuncommitted", "tablock", "paglock" };
    static readonly HashSet<string> DateParts = new(StringComparer.OrdinalIgnoreCase) { "dateadd", "datediff", "datepart" };
    static readonly Dictionary<string, string> Styles = new()
    {
        ["120"] = "YYYY-MM-DD HH24:MI:SS", ["20"] = "YYYY-MM-DD HH24:MI:SS", ["121"] = "YYYY-MM-DD HH24:MI:SS.MS", ["23"] = "YYYY-MM-DD",
        ["112"] = "YYYYMMDD", ["102"] = "YYYY.MM.DD", ["104"] = "DD.MM.YYYY", ["103"] = "DD/MM/YYYY", ["108"] = "HH24:MI:SS", ["101"] = "MM/DD/YYYY",
        ["105"] = "DD-MM-YYYY", ["110"] = "MM-DD-YYYY"
    };

    public static List<Statement> Translate(string sql, Dictionary<string, string> parameters = null)
    {
        var result = new List<Statement>();
        // base64 text to bytes through T-SQL's XML: CAST(CAST(N'' AS XML).value('xs:base64Binary(sql:column("c"))', 'VARBINARY(MAX)') AS VARCHAR(MAX))
        sql = System.Text.RegularExpressions.Regex.Replace(sql,
            @"CAST\(\s*CAST\(\s*N?''\s*AS\s+XML\s*\)\s*\.\s*value\(\s*'xs:base64Binary\(sql:column\(""(\w+)""\)\)'\s*,\s*'VARBINARY\(MAX\)'\s*\)\s*AS\s+VARCHAR\(MAX\)\s*\)",
            "decode($1, 'base64')", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        foreach (var st in Split(Tokens(sql, parameters)))
        {
            // SET and USE statements are dropped without being run, so session options and a
            // change of database have no effect here, unlike SQL Server, which executes them.
            if (st.Count == 0 || st[0].Is("set") || st[0].Is("use")) continue;
            var list = st;
            bool ddl = list[0].Is("create") || list[0].Is("alter");
            Types(list, ddl);
            Functions(list);
            IsNullScale(list);
            // A CREATE FUNCTION becomes a PostgreSQL SQL function that keeps only the expression
            // between RETURN and the last END, so statements before RETURN in the body are not
            // carried over, unlike SQL Server, which runs the whole body.
            if (ddl && list.Count > 2 && list[1].Is("function")) { result.Add(new Statement { Sql = Function(list) }); continue; }
            ForXmlPath(list);
            EmptyText(list);
            Top(list, 0, list.Count);
            UnionOrder(list);
            NullsOrder(list);
            UpdateFrom(list);
            if (list[0].Is("truncate")) list.Add(new T(K.Id, "restart identity")); // as SQL Server, TRUNCATE reseeds
            if ((list[0].Is("begin") || list[0].Is("commit") || list[0].Is("rollback")) && list.Count > 1 && (list[1].Is("tran") || list[1].Is("transaction"))) list.RemoveAt(1);
            if (list[0].Is("with") || list[0].Is("merge")) Merge(list);
            result.Add(new Statement { Sql = Join(list) });
        }
        return result;
    }

    static string Join(List<T> list)
    {
        var b = new StringBuilder();
        foreach (var t in list) { if (b.Length > 0) b.Append(' '); b.Append(t); }
        return b.ToString();
    }

    static List<T> Tokens(string s, Dictionary<string, string> parameters)
    {
        var r = new List<T>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'' && (i == 0 || !IsWord(s[i - 1]))))
            {
                int st = c == '\'' ? i : i + 1, j = st + 1;
                while (j < s.Length) { if (s[j] == '\'') { if (j + 1 < s.Length && s[j + 1] == '\'') { j += 2; continue; } break; } j++; }
                r.Add(new T(K.Str, s.Substring(st, Math.Min(j + 1, s.Length) - st)));
                i = j + 1; continue;
            }
            if (c == '[' || c == '"')
            {
                char end = c == '[' ? ']' : '"';
                var b = new StringBuilder();
                int j = i + 1;
                while (j < s.Length) { if (s[j] == end) { if (j + 1 < s.Length && s[j + 1] == end) { b.Append(end); j += 2; continue; } break; } b.Append(s[j]); j++; }
                r.Add(new T(K.QId, AsciiLower(b.ToString())));
                i = j + 1; continue;
            }
            if (c == '@')
            {
                int j = i + 1;
                while (j < s.Length && (IsWord(s[j]) || s[j] == '@')) j++;
                string name = s.Substring(i, j - i);
                i = j;
                if (name.Equals("@@identity", StringComparison.OrdinalIgnoreCase)) { r.Add(new T(K.Id, "lastval")); r.Add(new T(K.LP, "(")); r.Add(new T(K.RP, ")")); }
                else if (parameters != null && parameters.TryGetValue(name, out var v)) r.Add(new T(K.Str, v));
                else r.Add(new T(K.Var, name));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int j = i;
                while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                if (j < s.Length && (s[j] == 'e' || s[j] == 'E') && j + 1 < s.Length && (char.IsDigit(s[j + 1]) || s[j + 1] == '-' || s[j + 1] == '+')) { j += 2; while (j < s.Length && char.IsDigit(s[j])) j++; }
                r.Add(new T(K.Num, s.Substring(i, j - i))); i = j; continue;
            }
            if (IsWord(c) || c == '#')
            {
                int j = i;
                while (j < s.Length && (IsWord(s[j]) || s[j] == '#' || s[j] == '$')) j++;
                r.Add(new T(K.Id, s.Substring(i, j - i))); i = j; continue;
            }
            if (c == '(') { r.Add(new T(K.LP, "(")); i++; continue; }
            if (c == ')') { r.Add(new T(K.RP, ")")); i++; continue; }
            if (c == ',') { r.Add(new T(K.Comma, ",")); i++; continue; }
            if (c == ';') { r.Add(new T(K.Semi, ";")); i++; continue; }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "::" || two == "||" || two == "!<" || two == "!>")
            {
                r.Add(new T(K.Sym, two == "!=" ? "<>" : two == "!<" ? ">=" : two == "!>" ? "<=" : two)); i += 2; continue;
            }
            r.Add(new T(K.Sym, c.ToString())); i++;
        }
        // dbo. and base.dbo. prefixes, table hints, SCOPE_IDENTITY()
        for (int k = 0; k < r.Count; k++)
        {
            if (Dbo(r, k + 2) && r[k + 1].t == "." && r[k + 3 < r.Count ? k + 3 : k].t == "." && (r[k].k == K.Id || r[k].k == K.QId)) { r.RemoveRange(k, 4); k--; continue; }
            if (Dbo(r, k) && k + 1 < r.Count && r[k + 1].t == ".") { r.RemoveRange(k, 2); k--; continue; }
            // Table hints such as NOLOCK, UPDLOCK or HOLDLOCK are removed, so the statement runs
            // without the locking or isolation that SQL Server applies for them.
            if (At(r, k, "with") && k + 3 < r.Count && r[k + 1].k == K.LP && Hints.Contains(r[k + 2].t)) { int e = Close(r, k + 1); r.RemoveRange(k, e - k + 1); k--; continue; }
            if (r[k].k == K.LP && k + 2 < r.Count && Hints.Contains(r[k + 1].t) && r[k + 1].k == K.Id && r[k + 2].k == K.RP) { r.RemoveRange(k, 3); k--; continue; }
            if (At(r, k, "scope_identity") && k + 2 < r.Count && r[k + 1].k == K.LP) { r[k] = new T(K.Id, "lastval"); continue; }
            if (At(r, k, "information_schema") && k + 2 < r.Count && r[k + 1].t == "." && r[k + 2].Is("columns")) { r.RemoveRange(k, 3); r.Insert(k, new T(K.Id, "tsql_columns")); } // tsql.sql
        }
        return r;
    }

    static bool Dbo(List<T> r, int i) => i >= 0 && i < r.Count && (r[i].k == K.Id || r[i].k == K.QId) && r[i].t.Equals("dbo", StringComparison.OrdinalIgnoreCase);
    static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_';
    static bool At(List<T> r, int i, string w) => i >= 0 && i < r.Count && r[i].Is(w);
    static string AsciiLower(string s) { var a = s.ToCharArray(); for (int i = 0; i < a.Length; i++) if (a[i] >= 'A' && a[i] <= 'Z') a[i] = (char)(a[i] + 32); return new string(a); }

    static int Close(List<T> r, int open)
    {
        int d = 0;
        for (int i = open; i < r.Count; i++)
        {
            if (r[i].k == K.LP) d++;
            else if (r[i].k == K.RP && --d == 0) return i;
        }
        return r.Count - 1;
    }

    static readonly string[] Starters = { "insert", "update", "delete", "declare", "if", "exec", "execute", "create", "drop", "alter", "truncate", "set", "begin", "commit", "rollback" };

    static List<List<T>> Split(List<T> all)
    {
        var res = new List<List<T>>();
        var cur = new List<T>();
        int depth = 0;
        bool hasSource = false; // an INSERT has its VALUES or SELECT
        foreach (var t in all)
        {
            if (t.k == K.LP) depth++;
            if (t.k == K.RP) depth--;
            // A GO outside parentheses ends a statement as a semicolon does, whereas SQL Server
            // itself rejects GO, which only client tools treat as a batch separator.
            if (depth == 0 && (t.k == K.Semi || t.Is("go"))) { Flush(); continue; }
            if (depth == 0 && cur.Count > 0 && t.k == K.Id && !(cur.Count > 1 && cur[0].Is("create") && cur[1].Is("function")) && !cur[0].Is("with") && !cur[0].Is("merge"))
            {
                var prev = cur[^1];
                bool starter = Starters.Any(t.Is) && !prev.Is("on") && !prev.Is("for") && !(t.Is("set") && (cur[0].Is("update") || cur[0].Is("alter")));
                if (t.Is("select"))
                {
                    bool inUnion = prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect");
                    bool insertSource = cur[0].Is("insert") && !hasSource;
                    starter = !inUnion && !insertSource && !cur[0].Is("create") && !cur[0].Is("if");
                }
                if (starter) Flush();
            }
            if (depth == 0 && cur.Count > 0 && cur[0].Is("insert") && (t.Is("values") || t.Is("select"))) hasSource = true;
            cur.Add(t);
        }
        Flush();
        return res;

        void Flush() { if (cur.Count > 0) res.Add(cur); cur = new List<T>(); hasSource = false; }
    }

    static void Types(List<T> r, bool ddl)
    {
        for (int i = 0; i < r.Count; i++)
        {
            var t = r[i];
            if (t.k != K.Id) continue;
            string w = t.t.ToLowerInvariant();
            bool sized = i + 1 < r.Count && r[i + 1].k == K.LP;
            bool max = sized && i + 2 < r.Count && r[i + 2].Is("max");
            bool typePos = i > 0 && (r[i - 1].Is("as") || r[i - 1].k == K.Var || r[i - 1].k == K.QId || r[i - 1].k == K.Id || (r[i - 1].k == K.LP && i > 1 && r[i - 2].Is("convert")));
            if (!typePos) continue;
            switch (w)
            {
                case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "sysname":
                    if (w == "char" && !sized && !ddl) break;
                    if (ddl) { r[i] = new T(K.Id, "citext"); if (sized) r.RemoveRange(i + 1, Close(r, i + 1) - i); }
                    else if (max || w == "ntext" || w == "text") { r[i] = new T(K.Id, "text"); if (sized) r.RemoveRange(i + 1, Close(r, i + 1) - i); }
                    else r[i] = new T(K.Id, "varchar");
                    break;
                case "datetime": case "smalldatetime": case "datetime2": r[i] = new T(K.Id, "timestamp"); if (sized) r.RemoveRange(i + 1, Close(r, i + 1) - i); break;
                // bit and tinyint both become smallint, so values are stored as given, whereas SQL
                // Server turns any nonzero value assigned to a bit into 1 and rejects tinyint
                // values outside 0 to 255.
                case "tinyint": case "bit": r[i] = new T(K.Id, "smallint"); break;
                case "money": case "smallmoney": r[i] = new T(K.Id, "numeric(19,4)"); break;
                // float with any size becomes double precision, while SQL Server gives the 4-byte
                // real for float(1) through float(24).
                case "float": r[i] = new T(K.Id, "double precision"); if (sized) r.RemoveRange(i + 1, Close(r, i + 1) - i); break;
                case "uniqueidentifier": r[i] = new T(K.Id, "uuid"); break;
                case "image": case "varbinary": case "binary": r[i] = new T(K.Id, "bytea"); if (sized) r.RemoveRange(i + 1, Close(r, i + 1) - i); break;
                case "identity":
                    if (!ddl) break;
                    if (sized) r.RemoveRange(i + 1, Close(r, i + 1) - i);
                    r[i] = new T(K.Id, "generated by default as identity");
                    break;
            }
        }
    }

    static void Functions(List<T> r)
    {
        for (int i = 0; i + 1 < r.Count; i++)
        {
            if (r[i].k != K.Id || r[i + 1].k != K.LP) continue;
            if (DateParts.Contains(r[i].t) && i + 2 < r.Count && r[i + 2].k == K.Id)
                r[i + 2] = new T(K.Str, "'" + r[i + 2].t.ToLowerInvariant() + "'");
            else if (r[i].Is("getdate") || r[i].Is("sysdatetime")) r[i] = new T(K.Id, "getdate");
            else if (r[i].Is("newid")) r[i] = new T(K.Id, "gen_random_uuid");
            else if (r[i].Is("convert"))
            {
                int end = Close(r, i + 1);
                var args = Args(r, i + 2, end);
                var type = args[0];
                var expr = args.Count > 1 ? args[1] : new List<T>();
                var o = new List<T>();
                bool naDate = type[0].Is("timestamp") || type[0].Is("date");
                if (args.Count > 2 && args[2].Count == 1 && naDate && Styles.TryGetValue(args[2][0].t, out var wzor))
                {
                    // text to a date in the given style
                    o.Add(new T(K.Id, "cast")); o.Add(new T(K.LP, "(")); o.Add(new T(K.Id, "to_timestamp")); o.Add(new T(K.LP, "("));
                    o.AddRange(expr); o.Add(new T(K.Comma, ",")); o.Add(new T(K.Str, "'" + wzor + "'")); o.Add(new T(K.RP, ")"));
                    o.Add(new T(K.Id, "as")); o.AddRange(type); o.Add(new T(K.RP, ")"));
                }
                else if (args.Count > 2 && args[2].Count == 1 && Styles.TryGetValue(args[2][0].t, out var fmt))
                {
                    string len = type.Count > 2 && type[2].k == K.Num ? type[2].t : null;
                    if (len != null) { o.Add(new T(K.Id, "left")); o.Add(new T(K.LP, "(")); }
                    o.Add(new T(K.Id, "to_char")); o.Add(new T(K.LP, "(")); o.AddRange(expr); o.Add(new T(K.Comma, ",")); o.Add(new T(K.Str, "'" + fmt + "'")); o.Add(new T(K.RP, ")"));
                    if (len != null) { o.Add(new T(K.Comma, ",")); o.Add(new T(K.Num, len)); o.Add(new T(K.RP, ")")); }
                }
                else
                {
                    o.Add(new T(K.Id, "cast")); o.Add(new T(K.LP, "(")); o.AddRange(expr); o.Add(new T(K.Id, "as")); o.AddRange(type); o.Add(new T(K.RP, ")"));
                }
                r.RemoveRange(i, end - i + 1);
                r.InsertRange(i, o);
            }
        }
    }

    // The scale of each decimal column, as "table.column", and as "column" where every table gives it the same scale
    // (-1 where they differ); read when the stand-in starts.
    static readonly Dictionary<string, int> Scales = new(StringComparer.OrdinalIgnoreCase);

    public static void Skale(Npgsql.NpgsqlConnection c)
    {
        using var q = new Npgsql.NpgsqlCommand("select table_name::text, column_name::text, numeric_scale::int from information_schema.columns where table_schema = 'public' and data_type = 'numeric'", c);
        using var r = q.ExecuteReader();
        while (r.Read())
        {
            int skala = r.GetInt32(2);
            Scales[r.GetString(0) + "." + r.GetString(1)] = skala;
            Scales[r.GetString(1)] = Scales.TryGetValue(r.GetString(1), out int jest) && jest != skala ? -1 : skala;
        }
    }

    // ISNULL takes the type of its first argument: where that is a decimal column, or SUM/MIN/MAX of one (also as a
    // one-column subquery), a number given as the second argument gets the column's scale: isnull(sum(x),0) gives 0.000000.
    static void IsNullScale(List<T> r)
    {
        for (int i = 0; i + 1 < r.Count; i++)
        {
            if (!r[i].Is("isnull") || r[i + 1].k != K.LP) continue;
            var args = Args(r, i + 2, Close(r, i + 1));
            if (args.Count != 2 || args[1].Count != 1 || args[1][0].k != K.Num) continue;
            var a = args[0];
            var zrodlo = a;
            if (a.Count > 3 && a[0].k == K.LP && a[1].Is("select") && a[^1].k == K.RP)
            {
                int f = a.FindIndex(x => x.Is("from"));
                if (f < 0) continue;
                a = a.GetRange(2, f - 2);
            }
            if (a.Count > 3 && (a[0].Is("sum") || a[0].Is("min") || a[0].Is("max")) && a[1].k == K.LP && a[^1].k == K.RP) a = a.GetRange(2, a.Count - 3);
            string col = a.Count == 1 ? a[0].t : a.Count == 3 && a[1].t == "." ? a[2].t : null;
            if (col == null) continue;
            for (int k = 0; a.Count == 3 && k + 2 < zrodlo.Count; k++) // the table that the column's alias names
            {
                if (!zrodlo[k].Is("from") && !zrodlo[k].Is("join")) continue;
                int al = At(zrodlo, k + 2, "as") ? k + 3 : k + 2;
                if (al < zrodlo.Count && zrodlo[al].t.Equals(a[0].t, StringComparison.OrdinalIgnoreCase)) col = zrodlo[k + 1].t + "." + col;
            }
            if (!Scales.TryGetValue(col, out int skala) || skala <= 0) continue;
            args[1][0].t = decimal.Parse(args[1][0].t, System.Globalization.CultureInfo.InvariantCulture).ToString("F" + skala, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    static List<List<T>> Args(List<T> r, int from, int to)
    {
        var res = new List<List<T>> { new List<T>() };
        int d = 0;
        for (int i = from; i < to; i++)
        {
            if (r[i].k == K.LP) d++;
            if (r[i].k == K.RP) d--;
            if (d == 0 && r[i].k == K.Comma) { res.Add(new List<T>()); continue; }
            res[^1].Add(r[i]);
        }
        return res;
    }

    // CREATE FUNCTION f(@a type, ...) RETURNS type AS BEGIN RETURN expr END, as an SQL function of PostgreSQL.
    static string Function(List<T> r)
    {
        int open = 3, close = Close(r, open);
        var names = new List<string>();
        var types = new List<string>();
        if (close > open + 1)
            foreach (var a in Args(r, open + 1, close)) { names.Add(a[0].t); types.Add(Join(a.GetRange(1, a.Count - 1))); }
        int ret = close + 1, @as = r.FindIndex(ret, x => x.Is("as"));
        int body = r.FindIndex(@as, x => x.Is("return")) + 1, end = r.FindLastIndex(x => x.Is("end"));
        var expr = r.GetRange(body, end - body).Select(x => x.k == K.Var && names.Contains(x.t) ? new T(K.Id, "$" + (names.IndexOf(x.t) + 1)) : x).ToList();
        Top(expr, 0, expr.Count);
        return "create or replace function " + r[2] + "(" + string.Join(", ", types) + ") returns " + Join(r.GetRange(ret + 1, @as - ret - 1))
            + " language sql as $f$ select " + Join(expr) + " $f$";
    }

    // SQL Server sorts NULLs first ascending and last descending: ORDER BY items say so to PostgreSQL.
    // ORDER BY after a UNION may name a column of the first SELECT that the SELECT gave an alias: the alias is meant
    static void UnionOrder(List<T> r)
    {
        int d = 0, union = -1, order = -1;
        for (int i = 0; i < r.Count; i++)
        {
            if (r[i].k == K.LP) d++;
            else if (r[i].k == K.RP) d--;
            else if (d == 0 && union < 0 && r[i].Is("union")) union = i;
            else if (d == 0 && union > 0 && r[i].Is("order") && At(r, i + 1, "by")) order = i;
        }
        if (order < 0 || !r[0].Is("select")) return;
        var alias = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        d = 0;
        for (int i = 1; i + 3 < union; i++)
        {
            if (r[i].k == K.LP) d++;
            else if (r[i].k == K.RP) d--;
            else if (d == 0 && (r[i - 1].k == K.Comma || r[i - 1].Is("select")) && r[i].k == K.Id && r[i + 1].Is("as") && (r[i + 3].k == K.Comma || r[i + 3].Is("from")))
                alias[r[i].t] = r[i + 2];
        }
        for (int i = order + 2; i < r.Count; i++)
            if (r[i].k == K.Id && r[i - 1].t != "." && alias.TryGetValue(r[i].t, out var a)) r[i] = a;
    }

    static void NullsOrder(List<T> r)
    {
        for (int i = 0; i + 1 < r.Count; i++)
        {
            if (!r[i].Is("order") || !r[i + 1].Is("by")) continue;
            int d = 0, k = i + 2;
            for (; k <= r.Count; k++)
            {
                bool koniec = k == r.Count || (d == 0 && (r[k].k == K.RP || r[k].Is("limit") || r[k].Is("union") || r[k].Is("for") || r[k].Is("offset") || r[k].k == K.Semi));
                if (koniec || (d == 0 && r[k].k == K.Comma))
                {
                    var ost = r[k - 1];
                    r.InsertRange(k, new[] { new T(K.Id, "nulls"), new T(K.Id, ost.Is("desc") ? "last" : "first") });
                    k += 2;
                    if (koniec) break;
                    continue;
                }
                if (r[k].k == K.LP) d++;
                if (r[k].k == K.RP) d--;
            }
        }
    }

    // WITH s AS (...) MERGE t AS a USING s AS b ON ... WHEN MATCHED THEN UPDATE SET a.x=...
    // becomes MERGE INTO t AS a USING (...) AS b ON ... WHEN MATCHED THEN UPDATE SET x=...
    static void Merge(List<T> r)
    {
        if (r[0].Is("with"))
        {
            int m = r.FindIndex(x => x.Is("merge"));
            if (m < 0 || !r[2].Is("as")) return;
            string name = r[1].t;
            var body = r.GetRange(3, Close(r, 3) - 2);
            r.RemoveRange(0, m);
            int u = r.FindIndex(x => x.Is("using"));
            if (u < 0 || !r[u + 1].t.Equals(name, StringComparison.OrdinalIgnoreCase)) return;
            r.RemoveAt(u + 1);
            r.InsertRange(u + 1, body);
        }
        if (!r[1].Is("into")) r.Insert(1, new T(K.Id, "into"));
        string target = r[3].Is("as") ? r[4].t : null;
        for (int i = 0; i + 3 < r.Count; i++)
            if ((r[i].Is("set") || r[i].k == K.Comma) && target != null && r[i + 1].t.Equals(target, StringComparison.OrdinalIgnoreCase) && r[i + 2].t == ".")
                r.RemoveRange(i + 1, 2);
    }

    // In a condition, = '' and <> '' compare as text, so that a number or a date meets '' as T-SQL converts it (tsql.sql).
    // (SELECT e FROM … FOR XML PATH('')) joins the rows' e into one text: string_agg
    static void ForXmlPath(List<T> l)
    {
        for (int i = 0; i + 5 < l.Count; i++)
        {
            if (!(l[i].Is("for") && l[i + 1].Is("xml") && l[i + 2].Is("path") && l[i + 3].k == K.LP && l[i + 4].k == K.Str && l[i + 5].k == K.RP)) continue;
            int d = 0, s = -1, f = -1;
            for (int j = i - 1; j >= 0 && s < 0; j--)
                if (l[j].k == K.RP) d++; else if (l[j].k == K.LP) { if (d == 0) s = j + 1; else d--; }
            if (s < 0 || !l[s].Is("select")) continue;
            d = 0;
            for (int j = s + 1; j < i && f < 0; j++)
                if (l[j].k == K.LP) d++; else if (l[j].k == K.RP) d--; else if (d == 0 && l[j].Is("from")) f = j;
            if (f < 0) continue;
            l.RemoveRange(i, 6);
            l.Insert(f, new T(K.Sym, ")::text, '')"));
            l.Insert(s + 1, new T(K.Sym, "string_agg(("));
        }
    }

    static void EmptyText(List<T> r)
    {
        bool warunek = false;
        for (int i = 0; i + 1 < r.Count; i++)
        {
            if (r[i].Is("set")) warunek = false;
            if (r[i].Is("where") || r[i].Is("on") || r[i].Is("when") || r[i].Is("having")) warunek = true;
            if (warunek && r[i].k == K.Sym && (r[i].t == "=" || r[i].t == "<>") && r[i + 1].k == K.Str && r[i + 1].t == "''")
                r[i + 1] = new T(K.Str, "''::text");
        }
    }

    // SELECT [DISTINCT] TOP n ... becomes SELECT ... LIMIT n, at the end of that SELECT.
    static void Top(List<T> r, int from, int to)
    {
        for (int i = from; i < Math.Min(to, r.Count); i++)
        {
            if (!r[i].Is("select")) continue;
            int j = i + 1;
            if (At(r, j, "distinct") || At(r, j, "all")) j++;
            if (!At(r, j, "top")) continue;
            List<T> n;
            int cut;
            if (r[j + 1].k == K.LP) { int e = Close(r, j + 1); n = r.GetRange(j + 1, e - j); cut = e + 1 - j; }
            else { n = new List<T> { r[j + 1] }; cut = 2; }
            r.RemoveRange(j, cut);
            // With TOP n PERCENT, only the PERCENT word is removed, so n becomes a row count in
            // LIMIT rather than a percentage of the rows, unlike SQL Server.
            if (At(r, j, "percent")) r.RemoveAt(j);
            int d = 0, k = j;
            for (; k < r.Count; k++)
            {
                if (r[k].k == K.LP) d++;
                else if (r[k].k == K.RP) { if (d == 0) break; d--; }
                else if (d == 0 && (r[k].Is("union") || r[k].Is("except") || r[k].Is("intersect"))) break;
            }
            var lim = new List<T> { new T(K.Id, "limit") };
            lim.AddRange(n);
            if (k < r.Count && r[k].k == K.Id)
            {
                lim.Add(new T(K.RP, ")"));
                r.InsertRange(k, lim);
                r.Insert(i, new T(K.LP, "("));
            }
            else r.InsertRange(k, lim);
        }
    }

    // UPDATE a SET a.x=... FROM T AS a WHERE ...  becomes  UPDATE T AS a SET x=... WHERE ...;
    // UPDATE a SET ... FROM T AS a INNER JOIN U AS b ON c [WHERE w]  becomes  UPDATE T AS a SET ... FROM U AS b WHERE (c) AND (w)
    static void UpdateFrom(List<T> r)
    {
        // DELETE t FROM table AS t WHERE … deletes from table
        if (r.Count > 4 && r[0].Is("delete") && r[2].Is("from") && (r[1].k == K.Id || r[1].k == K.QId) && !r[1].Is("from")) { r.RemoveAt(1); return; }
        if (r.Count < 4 || !r[0].Is("update")) return;
        int set = 2;
        if (!r[set].Is("set")) return;
        string target = r[1].t;
        int d = 0, from = -1, where = r.Count;
        for (int i = set; i < r.Count; i++)
        {
            if (r[i].k == K.LP) d++;
            if (r[i].k == K.RP) d--;
            if (d != 0) continue;
            if (from < 0 && r[i].Is("from")) from = i;
            if (r[i].Is("where")) { where = i; break; }
        }
        if (from > 0)
        {
            int a = from + 2;
            if (At(r, a, "as")) a++;
            if (from + 2 == where && r[from + 1].t.Equals(target, StringComparison.OrdinalIgnoreCase))
                r.RemoveRange(from, 2); // UPDATE t SET ... FROM t WHERE ...
            else if (a + 1 == where && a < r.Count && r[a].t.Equals(target, StringComparison.OrdinalIgnoreCase))
            {
                var table = r[from + 1];
                r.RemoveRange(from, where - from);
                r.InsertRange(1, new[] { table, new T(K.Id, "as") });
                set += 2;
            }
            else if (a < r.Count && r[a].t.Equals(target, StringComparison.OrdinalIgnoreCase) && (At(r, a + 1, "join") || (At(r, a + 1, "inner") && At(r, a + 2, "join"))))
            {
                int jt = At(r, a + 1, "join") ? a + 2 : a + 3, on = -1, e = where;
                d = 0;
                for (int i = jt; i < where; i++)
                {
                    if (r[i].k == K.LP) d++;
                    if (r[i].k == K.RP) d--;
                    if (d != 0) continue;
                    if (on < 0 && r[i].Is("on")) on = i;
                    else if (on > 0 && (r[i].Is("inner") || r[i].Is("left") || r[i].Is("right") || r[i].Is("join") || r[i].Is("cross"))) { e = i; break; }
                }
                if (on < 0) return;
                var o = new List<T> { r[0], r[from + 1], new T(K.Id, "as"), r[1] };
                o.AddRange(r.GetRange(2, from - 2));
                o.Add(r[from]);
                o.AddRange(r.GetRange(jt, on - jt));
                o.AddRange(r.GetRange(e, where - e));
                o.Add(new T(K.Id, "where")); o.Add(new T(K.LP, "(")); o.AddRange(r.GetRange(on + 1, e - on - 1)); o.Add(new T(K.RP, ")"));
                if (where < r.Count) { o.Add(new T(K.Id, "and")); o.Add(new T(K.LP, "(")); o.AddRange(r.GetRange(where + 1, r.Count - where - 1)); o.Add(new T(K.RP, ")")); }
                r.Clear(); r.AddRange(o);
                set += 2;
            }
        }
        d = 0;
        for (int i = set; i + 3 < r.Count && !r[i].Is("where") && !r[i].Is("from"); i++)
        {
            if (r[i].k == K.LP) d++;
            if (r[i].k == K.RP) d--;
            if (d == 0 && (i == set || r[i].k == K.Comma) && r[i + 2].t == "." && r[i + 4 < r.Count ? i + 4 : i].t == "=")
                r.RemoveRange(i + 1, 2);
        }
    }
}
