// Stand-in for SQL Server: rewrites the T-SQL constructs the GT module uses into MariaDB SQL with the same meaning.
// A tokenizer plus a few pattern rewrites (not a full parser).
using System.Text;

namespace SqlServer;

sealed class Tok
{
    public string T, Ws = ""; public char K; // K: w word, n number, s string, p @param, o operator/punctuation
    public Tok(char k, string t, string ws = "") { K = k; T = t; Ws = ws; }
    public bool Is(string w) => K == 'w' && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
    public bool Op(string o) => K == 'o' && T == o;
}

sealed class Rewriter
{
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase) {
        "select","from","where","inner","left","right","outer","full","cross","join","on","and","or","not","set","values","group",
        "order","by","having","union","as","into","delete","update","insert","exec","execute","top","distinct","is","null","in",
        "like","between","case","when","then","else","end","limit","with" };
    readonly Dictionary<string, char> kinds; // "table.column" (lower case): u UUID, n number, d date column
    Dictionary<string, string> alias = new(StringComparer.OrdinalIgnoreCase);

    public Rewriter(Dictionary<string, char> columnKinds) { kinds = columnKinds; }

    public static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>(); int i = 0, n = s.Length;
        while (i < n)
        {
            int w0 = i;
            while (i < n)
            {
                if (char.IsWhiteSpace(s[i])) i++;
                else if (s[i] == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; }
                else if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; }
                else break;
            }
            string ws = w0 == i ? "" : " ";
            if (i >= n) break;
            char c = s[i]; int st = i;
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; st = i; c = '\''; }
            if (c == '\'')
            {
                i++;
                while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i += 2; else break; } else i++; }
                i = Math.Min(i + 1, n); r.Add(new Tok('s', s[st..i], ws));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok('n', s[st..i], ws));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                r.Add(new Tok(c == '@' ? 'p' : 'w', s[st..i], ws));
            }
            else
            {
                // Square brackets are not read as identifier quotes: [name] becomes the tokens
                // '[', name and ']' and is passed on as written, while SQL Server reads it as a
                // quoted name.
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                i += two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" ? 2 : 1;
                r.Add(new Tok('o', s[st..i], ws));
            }
        }
        return r;
    }

    public static string Join(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder(); Tok prev = null;
        foreach (var t in toks)
        {
            bool glue = prev != null && prev.K is 'w' or 'n' or 'p' && t.K is 'w' or 'n' or 'p';
            if (sb.Length > 0) sb.Append(t.Ws.Length > 0 || glue ? " " : "");
            sb.Append(t.T); prev = t;
        }
        return sb.ToString();
    }

    static int Close(List<Tok> l, int i) { int d = 0; for (; i < l.Count; i++) { if (l[i].Op("(")) d++; else if (l[i].Op(")") && --d == 0) return i; } return l.Count - 1; }

    /// <summary>Splits a batch into MariaDB statements (at ';' and where a new delete/update/insert/exec starts).</summary>
    public List<string> Batch(string sql)
    {
        var all = Tokenize(sql); var res = new List<string>(); var cur = new List<Tok>(); int d = 0;
        foreach (var t in all)
        {
            if (t.Op("(")) d++; else if (t.Op(")")) d--;
            bool start = d == 0 && cur.Count > 0 && (t.Is("delete") || t.Is("update") || t.Is("exec") || t.Is("execute") || t.Is("insert")
                || (t.Is("select") && !cur[^1].Is("union") && !cur[^1].Is("all") && (!cur[0].Is("insert") || cur.Any(x => x.Is("values") || x.Is("select")))));
            if (start || (d == 0 && t.Op(";"))) { if (cur.Count > 0) res.Add(Statement(cur)); cur = new List<Tok>(); if (!start) continue; }
            cur.Add(t);
        }
        if (cur.Count > 0) res.Add(Statement(cur));
        return res;
    }

    string Statement(List<Tok> s)
    {
        alias = new(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < s.Count; i++)
            if ((s[i].Is("from") || s[i].Is("join") || s[i].Is("update") || s[i].Is("into") || s[i].Is("insert") || s[i].Is("delete")) && s[i + 1].K == 'w' && !Keywords.Contains(s[i + 1].T))
            {
                alias[s[i + 1].T] = s[i + 1].T;
                int j = i + 2; if (j < s.Count && s[j].Is("as")) j++;
                if (j < s.Count && s[j].K == 'w' && !Keywords.Contains(s[j].T)) alias[s[j].T] = s[i + 1].T;
            }
        var f = s[0];
        if (f.Is("exec") || f.Is("execute"))
        {
            // Arguments are copied into call p(...) by position; a named argument such as @a=1
            // stays an expression inside the call, while SQL Server's exec binds it to the
            // parameter @a.
            var call = Tokenize("call"); call.Add(s[1]); call.Add(new Tok('o', "(")); call.AddRange(Level(s.GetRange(2, s.Count - 2))); call.Add(new Tok('o', ")"));
            return Join(call);
        }
        int limit = -1;
        for (int i = 0; i + 2 < s.Count; i++)
            if (s[i].Is("select") && s[i + 1].Is("top") && s[i + 2].K == 'n') { limit = int.Parse(s[i + 2].T); s.RemoveRange(i + 1, 2); break; }
        if (f.Is("insert") && s.Count > 1 && !s[1].Is("into")) s.Insert(1, new Tok('w', "into", " "));
        if (f.Is("insert")) InsertValues(s);
        if (f.Is("delete") && s.Count > 1 && !s[1].Is("from"))
        {
            int fr = s.FindIndex(2, t => t.Is("from"));
            if (fr == 2) { var a = AliasOf(s, 3, s[1].T); if (a != null) s[1] = new Tok('w', a, " "); }
            else s.Insert(1, new Tok('w', "from", " "));
        }
        if (f.Is("update")) s = UpdateFrom(s);
        var r = Level(s);
        if (limit >= 0) { r.Add(new Tok('w', "limit", " ")); r.Add(new Tok('n', limit.ToString(), " ")); }
        return Join(r);
    }

    // alias given to table `name` in a FROM list starting at index i
    static string AliasOf(List<Tok> s, int i, string name)
    {
        for (; i + 1 < s.Count; i++)
            if ((i == 0 || !s[i - 1].Op(".")) && s[i].K == 'w' && s[i].T.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                int j = i + 1; if (s[j].Is("as")) j++;
                return j < s.Count && s[j].K == 'w' && !Keywords.Contains(s[j].T) ? s[j].T : null;
            }
        return null;
    }

    // update t set x=… from t a join … where … → update t a join … set a.x=… where …
    static List<Tok> UpdateFrom(List<Tok> s)
    {
        int set = s.FindIndex(t => t.Is("set")), d = 0, fr = -1, wh = s.Count;
        if (set < 0) return s;
        for (int i = set; i < s.Count; i++)
        {
            if (s[i].Op("(")) d++; else if (s[i].Op(")")) d--;
            else if (d == 0 && s[i].Is("from") && fr < 0) fr = i;
            else if (d == 0 && s[i].Is("where") && fr >= 0) { wh = i; break; }
        }
        if (fr < 0) return s;
        string a = AliasOf(s, fr + 1, s[1].T) ?? s[1].T;
        var r = new List<Tok> { s[0] }; r.AddRange(s.GetRange(fr + 1, wh - fr - 1)); r.Add(new Tok('w', "set", " "));
        var items = Split(s.GetRange(set + 1, fr - set - 1));
        for (int k = 0; k < items.Count; k++)
        {
            var it = items[k];
            if (k > 0) r.Add(new Tok('o', ","));
            if (it.Count > 1 && it[0].K == 'w' && it[1].Op("=")) { r.Add(new Tok('w', a, " ")); r.Add(new Tok('o', ".")); r.Add(new Tok('w', it[0].T)); r.AddRange(it.Skip(1)); }
            else r.AddRange(it);
        }
        r.AddRange(s.Skip(wh));
        return r;
    }

    static List<List<Tok>> Split(List<Tok> l)
    {
        var res = new List<List<Tok>> { new() }; int d = 0;
        foreach (var t in l)
        {
            if (t.Op("(")) d++; else if (t.Op(")")) d--;
            if (d == 0 && t.Op(",")) res.Add(new()); else res[^1].Add(t);
        }
        return res;
    }

    // insert t (c1,…) values (v1,…): strip braces from values going into UUID columns, '' into number and date columns
    void InsertValues(List<Tok> s)
    {
        if (s.Count < 4 || !s[3].Op("(")) return;
        int c = Close(s, 3), v = c + 1;
        if (v >= s.Count || !s[v].Is("values") || !s[v + 1].Op("(")) return;
        var cols = Split(s.GetRange(4, c - 4)); var vals = Split(s.GetRange(v + 2, Close(s, v + 1) - v - 2));
        var outv = new List<Tok>();
        for (int k = 0; k < vals.Count; k++)
        {
            if (k > 0) outv.Add(new Tok('o', ","));
            char kind = k < cols.Count && cols[k].Count == 1 ? Kind(s[2].T, cols[k][0].T) : '\0';
            outv.AddRange(kind == 'u' ? Debrace(vals[k]) : Blank(vals[k], kind));
        }
        int e = Close(s, v + 1); s.RemoveRange(v + 2, e - v - 2); s.InsertRange(v + 2, outv);
    }

    char Kind(string table, string col) => kinds.GetValueOrDefault((table + "." + col).ToLowerInvariant());

    // the kind of a unit that is a plain column reference [q.]col ('\0' for anything else)
    char RefKind(List<Tok> u)
    {
        string q = null, c;
        if (u.Count == 1 && u[0].K == 'w' && !Keywords.Contains(u[0].T)) c = u[0].T;
        else if (u.Count == 3 && u[0].K == 'w' && u[1].Op(".") && u[2].K == 'w') { q = u[0].T; c = u[2].T; }
        else return '\0';
        if (q != null) return Kind(alias.TryGetValue(q, out var t) ? t : q, c);
        return alias.Values.Select(t => Kind(t, c)).FirstOrDefault(k => k != '\0');
    }

    bool UuidRef(List<Tok> u) => RefKind(u) == 'u';

    // SQL Server reads '' as 0 for a number column and as 1900-01-01 for a date column
    static List<Tok> Blank(List<Tok> u, char kind)
    {
        if (kind is not ('n' or 'd') || u.Count != 1) return u;
        string z = kind == 'n' ? "0" : "'1900-01-01'";
        if (u[0].K == 's' && u[0].T == "''") return new() { new Tok(kind == 'n' ? 'n' : 's', z, u[0].Ws) };
        if (u[0].K != 'p') return u;
        var r = Tokenize($"if(concat({u[0].T})='',{z},{u[0].T})"); r[0].Ws = u[0].Ws; return r;
    }

    static List<Tok> Debrace(List<Tok> u)
    {
        if (u.Count == 1 && u[0].K == 's') return new() { new Tok('s', u[0].T.Replace("{", "").Replace("}", ""), u[0].Ws) };
        if (u.Count == 1 && (u[0].K == 'n' || u[0].Is("null"))) return u;
        var r = Tokenize(" replace(replace("); r.AddRange(u); r.AddRange(Tokenize(",'{',''),'}','')")); return r;
    }

    // groups a token list into units: literal/word, q.col, f(...), (...)
    static List<List<Tok>> Units(List<Tok> l)
    {
        var res = new List<List<Tok>>();
        for (int i = 0; i < l.Count;)
        {
            int e = i;
            if (l[i].K == 'w' && !Keywords.Contains(l[i].T))
            {
                while (e + 2 < l.Count && l[e + 1].Op(".") && l[e + 2].K == 'w') e += 2;
                if (e + 1 < l.Count && l[e + 1].Op("(")) e = Close(l, e + 1);
            }
            else if (l[i].Op("(")) e = Close(l, i);
            res.Add(l.GetRange(i, e - i + 1)); i = e + 1;
        }
        return res;
    }

    /// <summary>Rewrites one nesting level: functions, select items, string '+', UUID comparisons.</summary>
    List<Tok> Level(List<Tok> l)
    {
        var u = Units(l);
        for (int i = 0; i < u.Count; i++)
        {
            var x = u[i];
            if (x.Count > 1 && x[^1].Op(")"))
            {
                int p = x.FindIndex(t => t.Op("("));
                var inner = Level(x.GetRange(p + 1, x.Count - p - 2));
                u[i] = p == 0 ? Wrap(new List<Tok>(), inner, x[0].Ws) : Func(x.GetRange(0, p), inner);
            }
        }
        // string concatenation: a chain of units joined by '+' with a string literal among them → concat(...)
        for (int i = 0; i + 2 < u.Count; i++)
        {
            int e = i; bool str = IsStr(u[i]);
            while (e + 2 < u.Count && u[e + 1].Count == 1 && u[e + 1][0].Op("+")) { e += 2; str |= IsStr(u[e]); }
            // A '+' chain with no string literal in it is left as '+', which MariaDB evaluates as
            // numeric addition; SQL Server concatenates when both operands are strings, so two
            // string columns joined by '+' give different results here.
            if (e == i || !str) { i = e; continue; }
            var c = Tokenize(" concat("); c[0].Ws = u[i][0].Ws;
            for (int k = i; k <= e; k += 2) { if (k > i) c.Add(new Tok('o', ",")); c.AddRange(u[k]); }
            c.Add(new Tok('o', ")")); u.RemoveRange(i, e - i + 1); u.Insert(i, c);
        }
        // select list: name=expr → expr as name
        for (int i = 0; i < u.Count; i++)
        {
            if (!(u[i].Count == 1 && u[i][0].Is("select"))) continue;
            int j = i + 1; if (j < u.Count && u[j][0].Is("distinct")) j++;
            int start = j;
            while (j < u.Count && !(u[j].Count == 1 && (u[j][0].Is("from") || u[j][0].Is("into") || u[j][0].Is("where") || u[j][0].Is("union") || u[j][0].Op(";")))) j++;
            var items = new List<List<Tok>>(); var cur = new List<Tok>(); var all = new List<List<Tok>>();
            for (int k = start; k <= j; k++)
            {
                if (k == j || (u[k].Count == 1 && u[k][0].Op(",")))
                {
                    var it = Units(cur);
                    if (it.Count > 2 && it[0].Count == 1 && it[0][0].K == 'w' && !Keywords.Contains(it[0][0].T) && it[1].Count == 1 && it[1][0].Op("="))
                    {
                        var ws = it[0][0].Ws; var nt = it.Skip(2).SelectMany(z => z).ToList(); nt[0] = new Tok(nt[0].K, nt[0].T, ws);
                        nt.Add(new Tok('w', "as", " ")); nt.Add(new Tok('w', "`" + it[0][0].T + "`", " ")); it = new() { nt };
                    }
                    if (all.Count > 0) all.Add(new() { new Tok('o', ",") });
                    all.AddRange(it); cur = new();
                }
                else cur.AddRange(u[k]);
            }
            u.RemoveRange(start, j - start); u.InsertRange(start, all); i = start + all.Count - 1;
        }
        // comparisons and assignments: SQL Server accepts '{…}' text for uniqueidentifier, '' for a number or date
        for (int i = 1; i + 1 < u.Count; i++)
        {
            var o = u[i]; if (o.Count != 1) continue;
            if (o[0].K == 'o' && o[0].T is "=" or "<>" or "!=")
            {
                char a = RefKind(u[i - 1]), b = RefKind(u[i + 1]);
                if (a == 'u' && b != 'u') u[i + 1] = Debrace(u[i + 1]); else if (b == 'u' && a != 'u') u[i - 1] = Debrace(u[i - 1]);
                else { u[i + 1] = Blank(u[i + 1], a); u[i - 1] = Blank(u[i - 1], b); }
            }
            else if (o[0].Is("in") && u[i + 1].Count > 3 && u[i + 1][1].Is("select") && !UuidRef(u[i - 1]))
            {
                var sub = Units(u[i + 1].GetRange(2, u[i + 1].Count - 3));
                if (sub.Count > 0 && UuidRef(sub[0])) u[i - 1] = Debrace(u[i - 1]);
            }
        }
        return u.SelectMany(z => z).ToList();
    }

    static bool IsStr(List<Tok> u) => u.Count == 1 && u[0].K == 's' || (u.Count > 1 && u[0].Is("concat"));

    static List<Tok> Wrap(List<Tok> head, List<Tok> inner, string ws)
    {
        var r = new List<Tok>(head); r.Add(new Tok('o', "(", head.Count == 0 ? ws : "")); r.AddRange(inner); r.Add(new Tok('o', ")")); return r;
    }

    // T-SQL functions → MariaDB
    List<Tok> Func(List<Tok> name, List<Tok> args)
    {
        string n = name.Count == 1 ? name[0].T.ToLowerInvariant() : "", ws = name[0].Ws;
        var a = Split(args);
        string S(List<Tok> x) => Join(x);
        // datediff ignores its first argument and always counts days, while SQL Server counts
        // units of that datepart, so a month part gives days here; isnumeric accepts only an
        // optional sign, an optional $, digits with at most one dot and an optional exponent,
        // while SQL Server's ISNUMERIC also returns 1 for text such as '1,000' or a lone '-'.
        string r = n switch
        {
            "isnull" => $"ifnull({S(args)})",
            "getdate" => "now(3)",
            "len" => $"char_length(rtrim({S(args)}))",
            "isnumeric" => $"(ifnull(trim({S(args)}),'') regexp '^[-+]?[$]?([0-9]+[.]?[0-9]*|[.][0-9]+)([eEdD][-+]?[0-9]+)?$')",
            "datediff" when a.Count == 3 => $"datediff({Date(a[2])},{Date(a[1])})",
            "convert" when a.Count >= 2 => Convert(a),
            _ => null
        };
        if (r == null) return Wrap(name, args, ws);
        var t = Tokenize(r); t[0].Ws = ws; return t;
    }

    static string Date(List<Tok> x) => Join(Blank(x, 'd'));

    // convert(varchar(n), x[, style]): the only conversion this code uses
    string Convert(List<List<Tok>> a)
    {
        var ty = a[0]; string x = Join(a[1]);
        string len = ty.Count >= 4 && ty[2].K == 'n' ? ty[2].T : null;
        // Any style argument gives the yyyy-mm-dd hh:mi:ss.fff layout cut to the varchar length
        // (23 when no length is given or it is larger), while SQL Server picks the layout by
        // style, e.g. 112 gives yyyymmdd and 101 mm/dd/yyyy; this matches style 121, and style 120
        // only for lengths up to 19.
        if (a.Count > 2) return $"left(date_format({x},'%Y-%m-%d %H:%i:%s.%f'),{Math.Min(int.Parse(len ?? "30"), 23)})";
        return UuidRef(a[1]) ? $"upper(cast({x} as char(38)))" : $"cast({x} as char{(len != null ? "(" + len + ")" : "")})";
    }
}
