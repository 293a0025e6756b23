// Stands in for the Jet OLE DB provider: translates the Jet SQL the project writes into SQLite SQL.
// Guids are stored as lowercase 'xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx' text, dates as 'yyyy-MM-dd HH:mm:ss' text,
// Booleans as 1/0; {guid}, quoted guid strings and #date# literals are normalised to those forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal enum TK { Word, Name, Str, Num, Param, Punct, Op, Group }

    internal sealed class Tok
    {
        public TK Kind;
        public string Text;
        public bool IsDate;
        public List<Tok> Items;
        public string ColumnType;   // for a parameter: the declared type of the column it is compared with or stored in

        public Tok(TK kind, string text) { Kind = kind; Text = text; }

        public bool Is(string word) { return Kind == TK.Word && String.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public bool IsSym(string s) { return (Kind == TK.Op || Kind == TK.Punct) && Text == s; }
        public string Upper { get { return Text.ToUpperInvariant(); } }
        public string Ident { get { return Kind == TK.Name || Kind == TK.Word ? Text : null; } }
    }

    internal static class JetSql
    {
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly Regex GuidRx = new Regex(@"^\{?(?:guid\s*\{)?([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\}?\}?$", RegexOptions.IgnoreCase);

        // ---------------------------------------------------------------- tokens

        public static List<Tok> Tokenize(string sql)
        {
            List<Tok> list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n) {
                char c = sql[i];
                if (Char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '[' || c == '`') {
                    char close = c == '[' ? ']' : '`';
                    int j = sql.IndexOf(close, i + 1);
                    if (j < 0) j = n;
                    list.Add(new Tok(TK.Name, sql.Substring(i + 1, j - i - 1)));
                    i = j + 1;
                    continue;
                }
                if (c == '\'' || c == '"') {
                    StringBuilder sb = new StringBuilder();
                    int j = i + 1;
                    while (j < n) {
                        if (sql[j] == c) {
                            if (j + 1 < n && sql[j + 1] == c) { sb.Append(c); j += 2; continue; }
                            break;
                        }
                        sb.Append(sql[j]);
                        j++;
                    }
                    list.Add(StrTok(sb.ToString()));
                    i = j + 1;
                    continue;
                }
                if (c == '#') {
                    int j = sql.IndexOf('#', i + 1);
                    DateTime d;
                    if (j > i && TryParseDate(sql.Substring(i + 1, j - i - 1), out d)) {
                        Tok t = new Tok(TK.Str, d.ToString(DateFormat, CultureInfo.InvariantCulture));
                        t.IsDate = true;
                        list.Add(t);
                        i = j + 1;
                        continue;
                    }
                    list.Add(new Tok(TK.Op, "#"));
                    i++;
                    continue;
                }
                if (c == '{') {
                    int depth = 0, j = i;
                    for (; j < n; j++) {
                        if (sql[j] == '{') depth++;
                        else if (sql[j] == '}' && --depth == 0) break;
                    }
                    string inner = sql.Substring(i, Math.Min(j, n - 1) - i + 1);
                    Match m = GuidRx.Match(inner.Replace(" ", ""));
                    list.Add(new Tok(TK.Str, m.Success ? m.Groups[1].Value.ToLowerInvariant() : inner));
                    i = j + 1;
                    continue;
                }
                if (IsHex(c) && i + 36 <= n && BareGuidRx.IsMatch(sql.Substring(i, 36)) && (i + 36 == n || !(Char.IsLetterOrDigit(sql[i + 36]) || sql[i + 36] == '_'))
                    && (i == 0 || !(Char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_'))) {
                    list.Add(new Tok(TK.Str, sql.Substring(i, 36).ToLowerInvariant()));
                    i += 36;
                    continue;
                }
                if (Char.IsDigit(c) || (c == '.' && i + 1 < n && Char.IsDigit(sql[i + 1]) && (list.Count == 0 || list[list.Count - 1].Kind != TK.Word && list[list.Count - 1].Kind != TK.Name))) {
                    int j = i;
                    while (j < n && (Char.IsDigit(sql[j]) || sql[j] == '.')) j++;
                    if (j < n && (sql[j] == 'e' || sql[j] == 'E') && j + 1 < n && (Char.IsDigit(sql[j + 1]) || ((sql[j + 1] == '-' || sql[j + 1] == '+') && j + 2 < n && Char.IsDigit(sql[j + 2])))) {
                        j += 2;
                        while (j < n && Char.IsDigit(sql[j])) j++;
                    }
                    list.Add(new Tok(TK.Num, sql.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (Char.IsLetter(c) || c == '_' || c == '$' || (c == '@' && i + 1 < n && sql[i + 1] == '@')) {
                    int j = i;
                    while (j < n && (Char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '$' || sql[j] == '@')) j++;
                    list.Add(new Tok(TK.Word, sql.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (c == '?') { list.Add(new Tok(TK.Param, "?")); i++; continue; }
                if (c == '@' || c == ':') {
                    int j = i + 1;
                    while (j < n && (Char.IsLetterOrDigit(sql[j]) || sql[j] == '_')) j++;
                    if (j > i + 1) { list.Add(new Tok(TK.Param, sql.Substring(i, j - i))); i = j; continue; }
                }
                if (c == '(' || c == ')' || c == ',' || c == '.' || c == ';') { list.Add(new Tok(TK.Punct, c.ToString())); i++; continue; }
                if (i + 1 < n) {
                    string two = sql.Substring(i, 2);
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "==" || two == "||") {
                        list.Add(new Tok(TK.Op, two));
                        i += 2;
                        continue;
                    }
                }
                list.Add(new Tok(TK.Op, c.ToString()));
                i++;
            }
            return list;
        }

        static readonly Regex BareGuidRx = new Regex(@"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");

        static bool IsHex(char c) { return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'); }

        static Tok StrTok(string s)
        {
            Match m = GuidRx.Match(s);
            if (m.Success) s = m.Groups[1].Value.ToLowerInvariant();
            return new Tok(TK.Str, s);
        }

        public static bool TryParseDate(string s, out DateTime d)
        {
            s = s.Trim();
            string[] formats = { "yyyy-M-d H:m:s", "yyyy-M-d H:m", "yyyy-M-d", "yyyy/M/d H:m:s", "yyyy/M/d H:m", "yyyy/M/d",
                                 "M/d/yyyy H:m:s", "M/d/yyyy H:m", "M/d/yyyy", "M/d/yyyy h:m:s tt", "M/d/yyyy h:m tt", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-M-d H:m:s.FFFFFFF" };
            if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        /// <summary>Nests the tokens inside parentheses into Group tokens.</summary>
        public static List<Tok> Nest(List<Tok> flat)
        {
            int pos = 0;
            return Nest(flat, ref pos);
        }

        static List<Tok> Nest(List<Tok> flat, ref int pos)
        {
            List<Tok> list = new List<Tok>();
            while (pos < flat.Count) {
                Tok t = flat[pos++];
                if (t.IsSym("(")) {
                    Tok g = new Tok(TK.Group, "()");
                    g.Items = Nest(flat, ref pos);
                    list.Add(g);
                }
                else if (t.IsSym(")")) {
                    return list;
                }
                else {
                    list.Add(t);
                }
            }
            return list;
        }

        public static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }
        public static string QuoteStr(string s) { return "'" + s.Replace("'", "''") + "'"; }

        public static string Emit(List<Tok> list, List<Tok> paramOrder)
        {
            StringBuilder sb = new StringBuilder();
            Emit(list, sb, paramOrder);
            return sb.ToString();
        }

        static void Emit(List<Tok> list, StringBuilder sb, List<Tok> paramOrder)
        {
            Tok prev = null;
            foreach (Tok t in list) {
                if (prev != null && !prev.IsSym(".") && !t.IsSym(".") && !(t.Kind == TK.Group && prev.Kind == TK.Word && !IsKeyword(prev.Upper))) sb.Append(' ');
                switch (t.Kind) {
                    case TK.Name: sb.Append(Quote(t.Text)); break;
                    case TK.Str: sb.Append(QuoteStr(t.Text)); break;
                    case TK.Param:
                        if (paramOrder != null) {
                            sb.Append("@p" + paramOrder.Count);
                            paramOrder.Add(t);
                        }
                        else sb.Append("?");
                        break;
                    case TK.Group:
                        sb.Append('(');
                        Emit(t.Items, sb, paramOrder);
                        sb.Append(')');
                        break;
                    default: sb.Append(t.Text); break;
                }
                prev = t;
            }
        }

        // ---------------------------------------------------------------- expressions (SELECT/INSERT/UPDATE/DELETE)

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "AS", "SET", "BY", "ORDER", "GROUP", "HAVING", "LIKE", "IS", "IN",
            "BETWEEN", "VALUES", "INTO", "JOIN", "INNER", "OUTER", "LEFT", "RIGHT", "FULL", "CROSS", "UNION", "ALL", "DISTINCT",
            "LIMIT", "OFFSET", "ASC", "DESC", "CASE", "WHEN", "THEN", "ELSE", "END", "UPDATE", "DELETE", "INSERT", "EXISTS",
            "ESCAPE", "CREATE", "TABLE", "ALTER", "ADD", "DROP", "COLUMN", "INDEX", "UNIQUE", "PRIMARY", "KEY", "CONSTRAINT",
            "REFERENCES", "DEFAULT", "COLLATE", "TOP", "PERCENT", "ANY", "SOME", "GLOB", "REGEXP", "MATCH", "USING", "NATURAL"
        };

        static bool IsKeyword(string upper) { return Keywords.Contains(upper); }
        internal static bool IsKeywordWord(string word) { return Keywords.Contains(word); }

        static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "LEFT", "JETLEFT" }, { "RIGHT", "JETRIGHT" }, { "LEN", "JETLEN" }, { "MID", "JETMID" }, { "INSTR", "JETINSTR" },
            { "INSTRREV", "JETINSTRREV" }, { "IIF", "JETIIF" }, { "NOW", "JETNOW" }, { "DATE", "JETDATE" }, { "TIME", "JETTIME" },
            { "FORMAT", "JETFORMAT" }, { "YEAR", "JETYEAR" }, { "MONTH", "JETMONTH" }, { "DAY", "JETDAY" }, { "HOUR", "JETHOUR" },
            { "MINUTE", "JETMINUTE" }, { "SECOND", "JETSECOND" }, { "WEEKDAY", "JETWEEKDAY" }, { "DATEADD", "JETDATEADD" },
            { "DATEDIFF", "JETDATEDIFF" }, { "DATEPART", "JETDATEPART" }, { "DATESERIAL", "JETDATESERIAL" }, { "DATEVALUE", "JETCDATE" },
            { "CSTR", "JETCSTR" }, { "CINT", "JETCINT" }, { "CLNG", "JETCINT" }, { "CBYTE", "JETCINT" }, { "CDBL", "JETCDBL" },
            { "CSNG", "JETCDBL" }, { "CCUR", "JETCDBL" }, { "CDEC", "JETCDBL" }, { "CDATE", "JETCDATE" }, { "CBOOL", "JETCBOOL" },
            { "UCASE", "upper" }, { "LCASE", "lower" }, { "NZ", "JETNZ" }, { "ISNULL", "JETISNULL" }, { "VAL", "JETVAL" },
            { "INT", "JETINT" }, { "FIX", "JETFIX" }, { "SGN", "JETSGN" }, { "SPACE", "JETSPACE" }, { "STRING", "JETSTRING" },
            { "CHR", "JETCHR" }, { "CHRW", "JETCHR" }, { "ASC", "JETASC" }, { "ASCW", "JETASC" }, { "STRCOMP", "JETSTRCOMP" },
            { "SQR", "JETSQR" }, { "FIRST", "JETFIRST" }, { "LAST", "JETLAST" }, { "GENGUID", "JETGENGUID" }, { "ISNUMERIC", "JETISNUMERIC" },
            { "ISDATE", "JETISDATE" }, { "STRREVERSE", "JETSTRREVERSE" }, { "LTRIM", "ltrim" }, { "RTRIM", "rtrim" }, { "TRIM", "trim" },
        };

        /// <summary>Rewrites one level of a DML statement (and, recursively, its groups) from Jet to SQLite.</summary>
        public static List<Tok> Xlate(List<Tok> list)
        {
            List<Tok> outp = new List<Tok>();
            List<Tok> limit = null;
            for (int i = 0; i < list.Count; i++) {
                Tok t = list[i];
                Tok next = i + 1 < list.Count ? list[i + 1] : null;
                if (t.Kind == TK.Group) {
                    t.Items = Xlate(t.Items);
                    outp.Add(t);
                    continue;
                }
                if (t.IsSym("/")) {
                    // Jet's '/' divides as Double
                    outp.Add(new Tok(TK.Op, "*"));
                    outp.Add(new Tok(TK.Num, "1.0"));
                    outp.Add(t);
                    continue;
                }
                // Jet's backslash is integer division that first rounds both operands to whole
                // numbers. SQLite's '/' keeps fractions when an operand is real, so 5.6 \ 2 gives
                // 2.8 here, where Jet gives 3.
                if (t.IsSym("\\")) { outp.Add(new Tok(TK.Op, "/")); continue; }
                if (t.Kind != TK.Word) { outp.Add(t); continue; }
                string u = t.Upper;
                bool afterDot = i > 0 && list[i - 1].IsSym(".");
                if (afterDot) { outp.Add(t); continue; }
                if (next != null && next.Kind == TK.Group && Functions.ContainsKey(u)) {
                    outp.Add(new Tok(TK.Word, Functions[u]));
                    continue;
                }
                switch (u) {
                    // In Jet, DISTINCTROW removes rows that are duplicates across every field of
                    // the source tables. DISTINCT compares only the selected columns, so it can
                    // return fewer rows than Jet when those columns repeat across different
                    // records.
                    case "DISTINCTROW": outp.Add(new Tok(TK.Word, "DISTINCT")); continue;
                    // Jet's True is -1, but here it becomes 1. Expressions that rely on True being
                    // -1, such as arithmetic on it or comparing with -1, give different results.
                    case "TRUE": outp.Add(new Tok(TK.Num, "1")); continue;
                    case "FALSE": outp.Add(new Tok(TK.Num, "0")); continue;
                    case "MOD": outp.Add(new Tok(TK.Op, "%")); continue;
                    case "@@IDENTITY": outp.Add(new Tok(TK.Word, "last_insert_rowid()")); continue;
                    case "SELECT":
                        outp.Add(t);
                        int k = i + 1;
                        if (k < list.Count && (list[k].Is("DISTINCT") || list[k].Is("DISTINCTROW") || list[k].Is("ALL"))) {
                            outp.Add(new Tok(TK.Word, list[k].Is("ALL") ? "ALL" : "DISTINCT"));
                            k++;
                        }
                        if (k + 1 < list.Count && list[k].Is("TOP")) {
                            Tok num = list[k + 1];
                            if (num.Kind == TK.Group && num.Items.Count == 1) num = num.Items[0];
                            k += 2;
                            // PERCENT is dropped, so TOP 10 PERCENT becomes LIMIT 10 and returns
                            // ten rows. Jet returns the top ten percent of the rows.
                            if (k < list.Count && list[k].Is("PERCENT")) k++;
                            limit = new List<Tok> { new Tok(TK.Word, "LIMIT"), num };
                        }
                        i = k - 1;
                        continue;
                }
                outp.Add(t);
            }
            if (limit != null) {
                int end = outp.Count;
                while (end > 0 && outp[end - 1].IsSym(";")) end--;
                outp.InsertRange(end, limit);
            }
            return Arith(outp);
        }

        static bool IsSegTok(List<Tok> list, int i)
        {
            Tok t = list[i];
            switch (t.Kind) {
                case TK.Num: case TK.Str: case TK.Name: case TK.Param: case TK.Group: return true;
                case TK.Punct: return t.Text == ".";
                case TK.Op: return "+-*/\\%&^".IndexOf(t.Text, StringComparison.Ordinal) >= 0 && t.Text.Length == 1;
                case TK.Word: return !IsKeyword(t.Upper);
            }
            return false;
        }

        static List<Tok> Arith(List<Tok> list)
        {
            List<Tok> outp = new List<Tok>();
            int i = 0;
            while (i < list.Count) {
                if (!IsSegTok(list, i)) { outp.Add(list[i]); i++; continue; }
                int j = i;
                while (j < list.Count && IsSegTok(list, j)) j++;
                outp.AddRange(RewriteSegment(list.GetRange(i, j - i)));
                i = j;
            }
            return outp;
        }

        static List<Tok> RewriteSegment(List<Tok> seg)
        {
            List<List<Tok>> parts = new List<List<Tok>> { new List<Tok>() };
            foreach (Tok t in seg) {
                if (t.IsSym("&")) parts.Add(new List<Tok>());
                else parts[parts.Count - 1].Add(t);
            }
            List<Tok> acc = null;
            foreach (List<Tok> p in parts) {
                List<Tok> e = RewriteAdditive(p);
                acc = acc == null ? e : Call("JETCAT", acc, e);
            }
            return acc;
        }

        static List<Tok> RewriteAdditive(List<Tok> part)
        {
            List<List<Tok>> terms = new List<List<Tok>> { new List<Tok>() };
            List<string> ops = new List<string>();
            bool expectOperand = true, plus = false, dateish = false;
            foreach (Tok t in part) {
                if ((t.IsSym("+") || t.IsSym("-")) && !expectOperand) {
                    ops.Add(t.Text);
                    if (t.Text == "+") plus = true;
                    terms.Add(new List<Tok>());
                    expectOperand = true;
                    continue;
                }
                if (t.IsDate || t.Is("JETNOW") || t.Is("JETDATE") || t.Is("JETCDATE") || t.Is("JETDATEADD") || t.Is("JETDATESERIAL")) dateish = true;
                terms[terms.Count - 1].Add(t);
                expectOperand = t.Kind == TK.Op || t.IsSym(".");
            }
            if (ops.Count == 0 || (!plus && !dateish)) return part;
            List<Tok> acc = terms[0];
            for (int k = 0; k < ops.Count; k++) {
                acc = Call(ops[k] == "+" ? "JETADD" : "JETSUB", acc, terms[k + 1]);
            }
            return acc;
        }

        static List<Tok> Call(string fn, List<Tok> a, List<Tok> b)
        {
            Tok g = new Tok(TK.Group, "()");
            g.Items = new List<Tok>(a);
            g.Items.Add(new Tok(TK.Punct, ","));
            g.Items.AddRange(b);
            return new List<Tok> { new Tok(TK.Word, fn), g };
        }

        /// <summary>Translates a Jet expression (a DEFAULT value) into a SQLite constant expression.</summary>
        public static string DefaultExpr(List<Tok> toks, string sqliteType)
        {
            if (toks.Count == 1 && toks[0].Kind == TK.Group) toks = toks[0].Items;
            if (toks.Count == 0) return null;
            string text = Emit(toks, null).Trim();
            string u = text.ToUpperInvariant().Replace(" ", "");
            if (u == "NOW()") return "(strftime('%Y-%m-%d %H:%M:%S','now','localtime'))";
            if (u == "DATE()") return "(strftime('%Y-%m-%d 00:00:00','now','localtime'))";
            if (u == "TIME()") return "(strftime('1899-12-30 %H:%M:%S','now','localtime'))";
            if (u == "GENGUID()") return "(lower(hex(randomblob(4))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(6))))";
            if (u == "TRUE" || u == "YES" || u == "ON") return "1";
            if (u == "FALSE" || u == "NO" || u == "OFF") return "0";
            if (sqliteType == "YESNO") {
                double d;
                if (Double.TryParse(u, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0 ? "1" : "0";
            }
            if (toks.Count == 1 && toks[0].Kind == TK.Str && sqliteType == "DATETIMETEXT") {
                DateTime d;
                if (TryParseDate(toks[0].Text, out d)) return QuoteStr(d.ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            if (toks.Count == 1 && (toks[0].Kind == TK.Str || toks[0].Kind == TK.Num)) return text;
            if (toks.Count == 2 && toks[0].IsSym("-") && toks[1].Kind == TK.Num) return "-" + toks[1].Text;
            return "(" + Emit(Xlate(toks), null) + ")";
        }
    }
}
