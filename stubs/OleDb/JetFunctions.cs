// Stands in for the Jet OLE DB provider: the Jet/VBA expression functions (Left, Right, Len, Mid, InStr, IIf, Now,
// Format, DateAdd, ...) and Jet's '+' and '&' operators, as SQLite functions named JET*, which the translated SQL calls.
using System;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class JetFunctions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Register()
        {
            Type[] types = {
                typeof(FAdd), typeof(FSub), typeof(FCat), typeof(FLeft), typeof(FRight), typeof(FLen), typeof(FMid), typeof(FInStr),
                typeof(FInStrRev), typeof(FIIf), typeof(FNow), typeof(FDate), typeof(FTime), typeof(FFormat), typeof(FYear),
                typeof(FMonth), typeof(FDay), typeof(FHour), typeof(FMinute), typeof(FSecond), typeof(FWeekday), typeof(FDateAdd),
                typeof(FDateDiff), typeof(FDatePart), typeof(FDateSerial), typeof(FCStr), typeof(FCInt), typeof(FCDbl), typeof(FCDate),
                typeof(FCBool), typeof(FNz), typeof(FIsNull), typeof(FVal), typeof(FInt), typeof(FFix), typeof(FSgn), typeof(FSpace),
                typeof(FString), typeof(FChr), typeof(FAsc), typeof(FStrComp), typeof(FSqr), typeof(FFirst), typeof(FLast),
                typeof(FGenGuid), typeof(FIsNumeric), typeof(FIsDate), typeof(FStrReverse)
            };
            foreach (Type t in types) SqliteFunction.RegisterFunction(t);
        }

        internal static bool IsNull(object o) { return o == null || o is DBNull; }

        internal static bool IsNumber(object o) { return o is long || o is double || o is int || o is decimal || o is float || o is short || o is byte || o is bool; }

        internal static string Str(object o)
        {
            if (IsNull(o)) return null;
            if (o is double) return ((double)o).ToString("R", Inv);
            if (o is byte[]) return Encoding.UTF8.GetString((byte[])o);
            return Convert.ToString(o, Inv);
        }

        internal static bool TryNum(object o, out object num)
        {
            num = null;
            if (IsNumber(o)) { num = o is long || o is int || o is short || o is byte ? (object)Convert.ToInt64(o) : Convert.ToDouble(o, Inv); return true; }
            string s = o as string;
            if (s == null) return false;
            long l;
            if (Int64.TryParse(s.Trim(), NumberStyles.Integer, Inv, out l)) { num = l; return true; }
            double d;
            if (Double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d)) { num = d; return true; }
            return false;
        }

        internal static double Dbl(object o)
        {
            object n;
            if (TryNum(o, out n)) return Convert.ToDouble(n, Inv);
            DateTime d;
            if (TryDate(o, out d)) return d.ToOADate();
            throw new InvalidCastException("Data type mismatch in criteria expression.");
        }

        internal static long Lng(object o) { return (long)Math.Round(Dbl(o), MidpointRounding.ToEven); }

        internal static bool TryDate(object o, out DateTime d)
        {
            d = DateTime.MinValue;
            string s = o as string;
            if (s == null) return false;
            if (s.Length >= 8 && s.Length <= 19 && (Char.IsDigit(s[0])) && (s.IndexOf('-') > 0 || s.IndexOf('/') > 0 || s.IndexOf(':') > 0))
                return JetSql.TryParseDate(s, out d);
            return false;
        }

        internal static DateTime Date(object o)
        {
            DateTime d;
            if (TryDate(o, out d)) return d;
            if (o is string && JetSql.TryParseDate((string)o, out d)) return d;
            return DateTime.FromOADate(Dbl(o));
        }

        /// <summary>
        /// Date results come back as text in JetSql.DateFormat. Jet returns them as Date/Time
        /// values.
        /// </summary>
        internal static string DateStr(DateTime d) { return d.ToString(JetSql.DateFormat, Inv); }

        internal static object Num(double d)
        {
            if (d == Math.Floor(d) && d >= Int64.MinValue && d <= Int64.MaxValue) return (long)d;
            return d;
        }

        internal static object Add(object a, object b, int sign)
        {
            if (IsNull(a) || IsNull(b)) return null;
            object na, nb;
            bool numA = TryNum(a, out na), numB = TryNum(b, out nb);
            DateTime da, db;
            bool dateA = !IsNumber(a) && TryDate(a, out da), dateB = !IsNumber(b) && TryDate(b, out db);
            if (sign > 0 && a is string && b is string) return (string)a + (string)b;
            if (dateA && (numB || dateB)) {
                TryDate(a, out da);
                if (dateB) { TryDate(b, out db); return sign > 0 ? (object)DateStr(DateTime.FromOADate(da.ToOADate() + db.ToOADate())) : da.ToOADate() - db.ToOADate(); }
                return DateStr(DateTime.FromOADate(da.ToOADate() + sign * Convert.ToDouble(nb, Inv)));
            }
            if (dateB && numA && sign > 0) {
                TryDate(b, out db);
                return DateStr(DateTime.FromOADate(db.ToOADate() + Convert.ToDouble(na, Inv)));
            }
            if (numA && numB) {
                if (na is long && nb is long) {
                    long x = (long)na, y = (long)nb;
                    try { return checked(sign > 0 ? x + y : x - y); }
                    catch (OverflowException) { return sign > 0 ? (double)x + y : (double)x - y; }
                }
                return sign > 0 ? Convert.ToDouble(na, Inv) + Convert.ToDouble(nb, Inv) : Convert.ToDouble(na, Inv) - Convert.ToDouble(nb, Inv);
            }
            if (sign > 0) return Str(a) + Str(b);
            throw new InvalidCastException("Data type mismatch in criteria expression.");
        }

        internal static string Format(object v, string fmt)
        {
            if (IsNull(v)) return null;
            DateTime d;
            if (fmt == null) return Str(v);
            string f = fmt.Trim();
            string lf = f.ToLowerInvariant();
            if (v is string && TryDate(v, out d) || (lf.IndexOfAny(new[] { 'y', 'd', 'h', 'n', 's' }) >= 0 && lf.IndexOf('#') < 0 && lf.IndexOf('0') < 0 && !IsNumber(v))) {
                d = Date(v);
                switch (lf) {
                    // These named formats use fixed invariant patterns. VBA takes them from the
                    // system's regional settings, so output can differ from Jet on other locales.
                    case "general date": return d.ToString("yyyy-M-d H:mm:ss", Inv);
                    case "long date": return d.ToString("D", Inv);
                    case "short date": return d.ToString("yyyy-M-d", Inv);
                    case "long time": return d.ToString("H:mm:ss", Inv);
                    case "short time": return d.ToString("HH:mm", Inv);
                }
                // VBA date format: m = month (minutes after h), n = minutes.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < f.Length; i++) {
                    char c = f[i];
                    int run = 1;
                    while (i + run < f.Length && Char.ToLowerInvariant(f[i + run]) == Char.ToLowerInvariant(c)) run++;
                    char lc = Char.ToLowerInvariant(c);
                    string tok = new string(lc, run);
                    bool afterHour = sb.Length > 0 && f.Substring(0, i).ToLowerInvariant().TrimEnd(':', ' ').EndsWith("h");
                    switch (lc) {
                        case 'y': sb.Append(run <= 2 ? d.ToString("yy", Inv) : d.ToString("yyyy", Inv)); break;
                        case 'm': sb.Append(afterHour ? d.ToString(run == 1 ? "%m" : "mm", Inv) : d.ToString(run == 1 ? "%M" : run == 2 ? "MM" : run == 3 ? "MMM" : "MMMM", Inv)); break;
                        case 'd': sb.Append(d.ToString(run == 1 ? "%d" : run == 2 ? "dd" : run == 3 ? "ddd" : "dddd", Inv)); break;
                        case 'h': sb.Append(d.ToString(run == 1 ? "%H" : "HH", Inv)); break;
                        case 'n': sb.Append(d.ToString(run == 1 ? "%m" : "mm", Inv)); break;
                        case 's': sb.Append(d.ToString(run == 1 ? "%s" : "ss", Inv)); break;
                        default: sb.Append(f, i, run); break;
                    }
                    i += run - 1;
                }
                return sb.ToString();
            }
            double x = Dbl(v);
            switch (lf) {
                case "general number": return x.ToString(Inv);
                case "fixed": return x.ToString("0.00", Inv);
                case "standard": return x.ToString("#,##0.00", Inv);
                case "percent": return (x * 100).ToString("0.00", Inv) + "%";
                // Currency here is the Standard pattern with no currency symbol. VBA's Currency
                // format adds the locale's symbol.
                case "currency": return x.ToString("#,##0.00", Inv);
            }
            return x.ToString(f, Inv);
        }

        internal static object AddInterval(string interval, double n, DateTime d)
        {
            switch ((interval ?? "").ToLowerInvariant()) {
                case "yyyy": return DateStr(d.AddYears((int)n));
                case "q": return DateStr(d.AddMonths((int)n * 3));
                case "m": return DateStr(d.AddMonths((int)n));
                case "y": case "d": case "w": return DateStr(d.AddDays(n));
                case "ww": return DateStr(d.AddDays(7 * n));
                case "h": return DateStr(d.AddHours(n));
                case "n": return DateStr(d.AddMinutes(n));
                case "s": return DateStr(d.AddSeconds(n));
            }
            throw new ArgumentException("Invalid procedure call: DateAdd('" + interval + "')");
        }

        internal static long Diff(string interval, DateTime a, DateTime b)
        {
            switch ((interval ?? "").ToLowerInvariant()) {
                case "yyyy": return b.Year - a.Year;
                case "q": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "m": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                case "y": case "d": return (long)(b.Date - a.Date).TotalDays;
                case "w": return (long)((b.Date - a.Date).TotalDays / 7);
                case "ww": return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "h": return (long)(new DateTime(b.Year, b.Month, b.Day, b.Hour, 0, 0) - new DateTime(a.Year, a.Month, a.Day, a.Hour, 0, 0)).TotalHours;
                case "n": return (long)(new DateTime(b.Year, b.Month, b.Day, b.Hour, b.Minute, 0) - new DateTime(a.Year, a.Month, a.Day, a.Hour, a.Minute, 0)).TotalMinutes;
                case "s": return (long)(b - a).TotalSeconds;
            }
            throw new ArgumentException("Invalid procedure call: DateDiff('" + interval + "')");
        }

        internal static object Part(string interval, DateTime d)
        {
            switch ((interval ?? "").ToLowerInvariant()) {
                case "yyyy": return (long)d.Year;
                case "q": return (long)((d.Month - 1) / 3 + 1);
                case "m": return (long)d.Month;
                case "y": return (long)d.DayOfYear;
                case "d": return (long)d.Day;
                case "w": return (long)d.DayOfWeek + 1;
                case "ww": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                case "h": return (long)d.Hour;
                case "n": return (long)d.Minute;
                case "s": return (long)d.Second;
            }
            throw new ArgumentException("Invalid procedure call: DatePart('" + interval + "')");
        }
    }

    /// <summary>A Jet function: an exception must not cross SQLite's native frames (Mono would crash), so a
    /// failing call answers NULL.</summary>
    internal abstract class JetScalar : SqliteFunction
    {
        protected abstract object Call(object[] args);

        /// <summary>
        /// A failing call returns NULL in this stub. Jet instead stops the query with an error such
        /// as "Invalid procedure call" or "Data type mismatch", so errors that Jet would report
        /// pass without notice here.
        /// </summary>
        public override object Invoke(object[] args)
        {
            try {
                object r = Call(args);
                return r ?? DBNull.Value;
            }
            catch (Exception) {
                return DBNull.Value;
            }
        }
    }

    [SqliteFunction(Name = "JETADD", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FAdd : JetScalar { protected override object Call(object[] a) { return JetFunctions.Add(a[0], a[1], 1); } }

    [SqliteFunction(Name = "JETSUB", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FSub : JetScalar { protected override object Call(object[] a) { return JetFunctions.Add(a[0], a[1], -1); } }

    [SqliteFunction(Name = "JETCAT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FCat : JetScalar { protected override object Call(object[] a) { return (JetFunctions.Str(a[0]) ?? "") + (JetFunctions.Str(a[1]) ?? ""); } }

    [SqliteFunction(Name = "JETLEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FLeft : JetScalar
    {
        protected override object Call(object[] a)
        {
            string s = JetFunctions.Str(a[0]);
            if (s == null) return null;
            int n = (int)JetFunctions.Lng(a[1]);
            // A negative length gives an empty string here through Math.Max. VBA's Left raises
            // "Invalid procedure call" instead.
            return n >= s.Length ? s : s.Substring(0, Math.Max(0, n));
        }
    }

    [SqliteFunction(Name = "JETRIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FRight : JetScalar
    {
        protected override object Call(object[] a)
        {
            string s = JetFunctions.Str(a[0]);
            if (s == null) return null;
            int n = (int)JetFunctions.Lng(a[1]);
            // A negative length gives an empty string here through Math.Max. VBA's Right raises
            // "Invalid procedure call" instead.
            return n >= s.Length ? s : s.Substring(s.Length - Math.Max(0, n));
        }
    }

    [SqliteFunction(Name = "JETLEN", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FLen : JetScalar
    {
        protected override object Call(object[] a) { string s = JetFunctions.Str(a[0]); return s == null ? null : (object)(long)s.Length; }
    }

    [SqliteFunction(Name = "JETMID", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FMid : JetScalar
    {
        protected override object Call(object[] a)
        {
            string s = JetFunctions.Str(a[0]);
            if (s == null) return null;
            int start = (int)JetFunctions.Lng(a[1]) - 1;
            if (start >= s.Length) return "";
            int len = a.Length > 2 && !JetFunctions.IsNull(a[2]) ? (int)JetFunctions.Lng(a[2]) : s.Length;
            return s.Substring(start, Math.Min(len, s.Length - start));
        }
    }

    [SqliteFunction(Name = "JETINSTR", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FInStr : JetScalar
    {
        protected override object Call(object[] a)
        {
            int start = 1, k = 0;
            if (a.Length >= 3) { start = (int)JetFunctions.Lng(a[0]); k = 1; }
            string s = JetFunctions.Str(a[k]), t = JetFunctions.Str(a[k + 1]);
            if (s == null || t == null) return null;
            bool text = a.Length >= 4 && JetFunctions.Lng(a[3]) == 1;
            if (start > s.Length) return 0L;
            return (long)(s.IndexOf(t, start - 1, text ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) + 1);
        }
    }

    [SqliteFunction(Name = "JETINSTRREV", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FInStrRev : JetScalar
    {
        protected override object Call(object[] a)
        {
            string s = JetFunctions.Str(a[0]), t = JetFunctions.Str(a[1]);
            if (s == null || t == null) return null;
            int start = a.Length > 2 ? (int)JetFunctions.Lng(a[2]) : -1;
            if (start < 0 || start > s.Length) start = s.Length;
            if (t.Length == 0) return (long)start;
            return (long)(s.LastIndexOf(t, Math.Max(0, start - 1), StringComparison.Ordinal) + 1);
        }
    }

    [SqliteFunction(Name = "JETIIF", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class FIIf : JetScalar
    {
        protected override object Call(object[] a) { return !JetFunctions.IsNull(a[0]) && JetEngine.ToBool(a[0]) ? a[1] : a[2]; }
    }

    [SqliteFunction(Name = "JETNOW", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class FNow : JetScalar { protected override object Call(object[] a) { return JetFunctions.DateStr(DateTime.Now); } }

    [SqliteFunction(Name = "JETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class FDate : JetScalar { protected override object Call(object[] a) { return JetFunctions.DateStr(DateTime.Today); } }

    [SqliteFunction(Name = "JETTIME", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class FTime : JetScalar { protected override object Call(object[] a) { return JetFunctions.DateStr(new DateTime(1899, 12, 30) + DateTime.Now.TimeOfDay); } }

    [SqliteFunction(Name = "JETFORMAT", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FFormat : JetScalar
    {
        protected override object Call(object[] a) { return JetFunctions.Format(a[0], a.Length > 1 ? JetFunctions.Str(a[1]) : null); }
    }

    [SqliteFunction(Name = "JETYEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FYear : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)JetFunctions.Date(a[0]).Year; } }

    [SqliteFunction(Name = "JETMONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FMonth : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)JetFunctions.Date(a[0]).Month; } }

    [SqliteFunction(Name = "JETDAY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FDay : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)JetFunctions.Date(a[0]).Day; } }

    [SqliteFunction(Name = "JETHOUR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FHour : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)JetFunctions.Date(a[0]).Hour; } }

    [SqliteFunction(Name = "JETMINUTE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FMinute : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)JetFunctions.Date(a[0]).Minute; } }

    [SqliteFunction(Name = "JETSECOND", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FSecond : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)JetFunctions.Date(a[0]).Second; } }

    /// <summary>
    /// Only the date is read and any second argument is ignored, so Sunday always counts as 1.
    /// VBA's Weekday shifts the count by its first-day-of-week argument.
    /// </summary>
    [SqliteFunction(Name = "JETWEEKDAY", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FWeekday : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)((long)JetFunctions.Date(a[0]).DayOfWeek + 1); } }

    [SqliteFunction(Name = "JETDATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class FDateAdd : JetScalar
    {
        protected override object Call(object[] a)
        {
            if (JetFunctions.IsNull(a[1]) || JetFunctions.IsNull(a[2])) return null;
            return JetFunctions.AddInterval(JetFunctions.Str(a[0]), JetFunctions.Dbl(a[1]), JetFunctions.Date(a[2]));
        }
    }

    /// <summary>
    /// Any arguments after the third (first day of week, first week of year) are ignored, so "ww"
    /// always counts weeks that start on Sunday. VBA honours those arguments.
    /// </summary>
    [SqliteFunction(Name = "JETDATEDIFF", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FDateDiff : JetScalar
    {
        protected override object Call(object[] a)
        {
            if (JetFunctions.IsNull(a[1]) || JetFunctions.IsNull(a[2])) return null;
            return JetFunctions.Diff(JetFunctions.Str(a[0]), JetFunctions.Date(a[1]), JetFunctions.Date(a[2]));
        }
    }

    /// <summary>
    /// Any arguments after the second are ignored, so "ww" always uses Sunday weeks with the week
    /// holding 1 January as week 1. VBA's DatePart honours those arguments.
    /// </summary>
    [SqliteFunction(Name = "JETDATEPART", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FDatePart : JetScalar
    {
        protected override object Call(object[] a) { return JetFunctions.IsNull(a[1]) ? null : JetFunctions.Part(JetFunctions.Str(a[0]), JetFunctions.Date(a[1])); }
    }

    [SqliteFunction(Name = "JETDATESERIAL", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class FDateSerial : JetScalar
    {
        protected override object Call(object[] a)
        {
            // Years are taken as given, so 29 stays year 29. VBA's DateSerial maps two-digit years
            // into the 1900s or 2000s.
            return JetFunctions.DateStr(new DateTime((int)JetFunctions.Lng(a[0]), 1, 1).AddMonths((int)JetFunctions.Lng(a[1]) - 1).AddDays(JetFunctions.Lng(a[2]) - 1));
        }
    }

    [SqliteFunction(Name = "JETCSTR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FCStr : JetScalar { protected override object Call(object[] a) { return JetFunctions.Str(a[0]); } }

    /// <summary>
    /// No Integer range check is made and the result is a 64-bit long. VBA's CInt raises an
    /// overflow outside -32768 to 32767.
    /// </summary>
    [SqliteFunction(Name = "JETCINT", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FCInt : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)JetFunctions.Lng(a[0]); } }

    [SqliteFunction(Name = "JETCDBL", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FCDbl : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)JetFunctions.Dbl(a[0]); } }

    [SqliteFunction(Name = "JETCDATE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FCDate : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : JetFunctions.DateStr(JetFunctions.Date(a[0])); } }

    [SqliteFunction(Name = "JETCBOOL", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FCBool : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(JetEngine.ToBool(a[0]) ? 1L : 0L); } }

    [SqliteFunction(Name = "JETNZ", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FNz : JetScalar { protected override object Call(object[] a) { return !JetFunctions.IsNull(a[0]) ? a[0] : a.Length > 1 ? a[1] : (object)""; } }

    [SqliteFunction(Name = "JETISNULL", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FIsNull : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? 1L : 0L; } }

    [SqliteFunction(Name = "JETVAL", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FVal : JetScalar
    {
        protected override object Call(object[] a)
        {
            string s = (JetFunctions.Str(a[0]) ?? "").Replace(" ", "");
            int i = 0;
            while (i < s.Length && (Char.IsDigit(s[i]) || (i == 0 && (s[i] == '-' || s[i] == '+')) || (s[i] == '.' && s.IndexOf('.') == i))) i++;
            double d;
            // Only a sign, digits and one decimal point are read. VBA's Val also reads an exponent
            // and &H or &O prefixes, so "1E3" gives 1 here and 1000 in VBA.
            return Double.TryParse(s.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? JetFunctions.Num(d) : 0L;
        }
    }

    [SqliteFunction(Name = "JETINT", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FInt : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : JetFunctions.Num(Math.Floor(JetFunctions.Dbl(a[0]))); } }

    [SqliteFunction(Name = "JETFIX", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FFix : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : JetFunctions.Num(Math.Truncate(JetFunctions.Dbl(a[0]))); } }

    [SqliteFunction(Name = "JETSGN", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FSgn : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)(long)Math.Sign(JetFunctions.Dbl(a[0])); } }

    [SqliteFunction(Name = "JETSPACE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FSpace : JetScalar { protected override object Call(object[] a) { return new string(' ', (int)JetFunctions.Lng(a[0])); } }

    [SqliteFunction(Name = "JETSTRING", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FString : JetScalar
    {
        protected override object Call(object[] a)
        {
            string c = a[1] is string ? ((string)a[1]).Substring(0, 1) : ((char)JetFunctions.Lng(a[1])).ToString();
            return new string(c[0], (int)JetFunctions.Lng(a[0]));
        }
    }

    /// <summary>
    /// The code is taken as a UTF-16 unit. VBA's Chr maps codes 128 to 255 through the system ANSI
    /// code page.
    /// </summary>
    [SqliteFunction(Name = "JETCHR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FChr : JetScalar { protected override object Call(object[] a) { return ((char)JetFunctions.Lng(a[0])).ToString(); } }

    [SqliteFunction(Name = "JETASC", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FAsc : JetScalar { protected override object Call(object[] a) { string s = JetFunctions.Str(a[0]); return String.IsNullOrEmpty(s) ? null : (object)(long)s[0]; } }

    [SqliteFunction(Name = "JETSTRCOMP", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FStrComp : JetScalar
    {
        protected override object Call(object[] a)
        {
            string x = JetFunctions.Str(a[0]), y = JetFunctions.Str(a[1]);
            if (x == null || y == null) return null;
            bool text = a.Length > 2 && JetFunctions.Lng(a[2]) == 1;
            return (long)Math.Sign(String.Compare(x, y, text ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// A negative argument gives NaN from Math.Sqrt here, where VBA's Sqr raises "Invalid procedure
    /// call".
    /// </summary>
    [SqliteFunction(Name = "JETSQR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FSqr : JetScalar { protected override object Call(object[] a) { return JetFunctions.IsNull(a[0]) ? null : (object)Math.Sqrt(JetFunctions.Dbl(a[0])); } }

    [SqliteFunction(Name = "JETGENGUID", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class FGenGuid : JetScalar { protected override object Call(object[] a) { return Guid.NewGuid().ToString("D"); } }

    [SqliteFunction(Name = "JETISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FIsNumeric : JetScalar { protected override object Call(object[] a) { object n; return JetFunctions.TryNum(a[0], out n) ? 1L : 0L; } }

    [SqliteFunction(Name = "JETISDATE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FIsDate : JetScalar { protected override object Call(object[] a) { DateTime d; return a[0] is string && JetSql.TryParseDate((string)a[0], out d) ? 1L : 0L; } }

    [SqliteFunction(Name = "JETSTRREVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FStrReverse : JetScalar
    {
        protected override object Call(object[] a) { string s = JetFunctions.Str(a[0]); if (s == null) return null; char[] c = s.ToCharArray(); Array.Reverse(c); return new string(c); }
    }

    [SqliteFunction(Name = "JETFIRST", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal sealed class FFirst : SqliteFunction
    {
        public override void Step(object[] a, int stepNumber, ref object contextData) { if (stepNumber == 1) contextData = new object[] { a[0] }; }
        public override object Final(object contextData) { return contextData == null ? null : ((object[])contextData)[0]; }
    }

    [SqliteFunction(Name = "JETLAST", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal sealed class FLast : SqliteFunction
    {
        public override void Step(object[] a, int stepNumber, ref object contextData) { contextData = new object[] { a[0] }; }
        public override object Final(object contextData) { return contextData == null ? null : ((object[])contextData)[0]; }
    }
}
