// Stand-in for Access's Jet OLE DB provider, which these machines lack: just the System.Data.OleDb
// members that the library calls, handed on to SQLite through Microsoft.Data.Sqlite.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// What Jet does that SQLite does not: its SQL text, its functions and its value types.
    /// Dates are kept as text; a datetime column compares, sorts and groups its values as dates,
    /// and a text column regardless of case.
    /// </summary>
    internal static class JetSql
    {
        const string DateForm = "yyyy-MM-dd HH:mm:ss";
        static readonly string[] dateForms = { DateForm, "yyyy/M/d H:m:s", "yyyy/M/d H:m", "yyyy/M/d", "yyyy-M-d H:m:s",
            "yyyy-M-d H:m", "yyyy-M-d", "M/d/yyyy H:m:s", "M/d/yyyy H:m", "M/d/yyyy", "M/d/yyyy h:m:s tt" };

        static bool tryDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text.Trim(), dateForms, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        static DateTime toDate(object value)
        {
            DateTime date;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return tryDate(text, out date) ? date : DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        static string quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Turns Jet SQL into SQLite's: #date# literals into the one date form, ? into numbered
        /// values, Now(), True as -1, -- as two minus signs, text joined with +, select top N, and
        /// in DDL memo and the collations of text and datetime columns.
        /// </summary>
        internal static string Translate(string sql)
        {
            List<string> tokens = new List<string>();
            int parameter = 0;
            for (int i = 0; i < sql.Length;)
            {
                char c = sql[i];
                int start = i;
                if (c == '\'')
                {
                    StringBuilder text = new StringBuilder();
                    for (i++; i < sql.Length && (sql[i] != '\'' || (i + 1 < sql.Length && sql[i + 1] == '\'')); i++)
                        text.Append(sql[i] == '\'' ? sql[i++] : sql[i]);
                    i++;
                    tokens.Add(quote(text.ToString()));
                }
                else if (c == '#')
                {
                    i = sql.IndexOf('#', start + 1) + 1;
                    tokens.Add(quote(toDate(sql.Substring(start + 1, i - start - 2)).ToString(DateForm, CultureInfo.InvariantCulture)));
                }
                else if (c == '?')
                {
                    tokens.Add("$p" + parameter++);
                    i++;
                }
                else if (c == '[')
                {
                    i = sql.IndexOf(']', start) + 1;
                    tokens.Add(sql.Substring(start, i - start));
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || char.IsWhiteSpace(c))
                {
                    bool isSpace = char.IsWhiteSpace(c);
                    while (i < sql.Length && (isSpace ? char.IsWhiteSpace(sql[i]) : char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '.'))
                        i++;
                    tokens.Add(isSpace ? " " : sql.Substring(start, i - start));
                }
                else
                {
                    tokens.Add(c == '-' ? "- " : c.ToString());
                    i++;
                }
            }

            List<int> words = new List<int>();
            for (int i = 0; i < tokens.Count; i++)
                if (tokens[i] != " ")
                    words.Add(i);
            Func<int, string> word = w => w >= 0 && w < words.Count ? tokens[words[w]].ToLowerInvariant() : "";
            bool isDdl = word(0) == "create" || word(0) == "alter";
            string limit = "";
            if (word(0) == "select" && word(1) == "top")
            {
                limit = " limit " + word(2);
                tokens[words[1]] = tokens[words[2]] = "";
            }
            for (int w = 0; w < words.Count; w++)
            {
                string token = word(w);
                if (token == "now" && word(w + 1) == "(" && word(w + 2) == ")")
                {
                    tokens[words[w]] = "(datetime('now','localtime'))";
                    tokens[words[w + 1]] = tokens[words[w + 2]] = "";
                }
                else if (token == "+" && (word(w - 1).StartsWith("'") || word(w + 1).StartsWith("'")))
                    tokens[words[w]] = "||";
                else if (token == "true")
                    tokens[words[w]] = "-1";
                else if (token == "memo" && isDdl)
                    tokens[words[w]] = "text collate jettext";
                else if (token == "varchar" && isDdl)
                    tokens[words[word(w + 1) == "(" ? w + 3 : w]] += " collate jettext";
                else if (token == "datetime" && isDdl)
                    tokens[words[w]] += " collate jetdate";
            }
            return string.Concat(tokens).Trim().TrimEnd(';') + limit + ";";
        }

        internal static void AddFunctions(SqliteConnection conn)
        {
            conn.CreateCollation("jettext", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
            conn.CreateCollation("jetdate", (a, b) =>
            {
                DateTime x, y;
                return tryDate(a, out x) && tryDate(b, out y) ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            });
            // Jet's like, with % and _, regardless of case for every letter.
            conn.CreateFunction<string, string, object>("like", (pattern, text) => pattern == null || text == null ? null
                : (object)Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant));
            conn.CreateFunction<object, object>("year", v => v == null ? null : (object)(long)toDate(v).Year);
            conn.CreateFunction<object, object>("month", v => v == null ? null : (object)(long)toDate(v).Month);
            conn.CreateFunction<object, object>("cstr", v => v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture));
            conn.CreateFunction<object, object>("clng", v => v == null ? null : (object)(long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture)));
            // Format's m is the month, as in the patterns 'yyyy/m' and 'yyyymm'.
            conn.CreateFunction<object, string, object>("format", (v, pattern) => v == null ? null : toDate(v).ToString(pattern.Replace('m', 'M')));
            // A sum comes back as Jet's Currency, whatever SQLite stored its values as.
            conn.CreateAggregate("sum", (double?)null, (double? sum, object v) => v == null ? sum : (sum ?? 0) + Convert.ToDouble(v, CultureInfo.InvariantCulture), sum => (object)sum);
        }

        /// <summary>
        /// Jet's type for a column's declared type, or null where it has none.
        /// </summary>
        internal static Type TypeOf(string declared)
        {
            switch (declared.ToLowerInvariant())
            {
                case "money": return typeof(decimal);
                case "datetime": return typeof(DateTime);
                case "bit": return typeof(bool);
                case "byte": return typeof(byte);
                case "integer": return typeof(int);
                case "text": case "varchar": return typeof(string);
                default: return null;
            }
        }

        internal static Type TypeOf(object value)
        {
            return value is long ? typeof(int) : value is double ? typeof(decimal) : value.GetType();
        }

        internal static object ToJet(object value, Type type)
        {
            if (value is DBNull || type == typeof(object))
                return value;
            if (type == typeof(decimal))
                return decimal.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), 4) + 0.0000m;
            if (type == typeof(DateTime))
                return toDate(value);
            if (type == typeof(bool))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
