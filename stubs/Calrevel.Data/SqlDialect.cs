// Replacement for the maker's data library add-on namespace (Calrevel.Add.DCEngine, which
// ScheduledFilmRepository imports without using a name from it). SqlDialect is the one place where the
// SQL Server forms that the project's SQL uses are turned into PostgreSQL before DCEngine runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Calrevel.Add.DCEngine
{
    /// <summary>
    /// Converts: dbo. prefixes, #temp tables with their IF OBJECT_ID(...) DROP TABLE guard,
    /// DECLARE/SET @variable = (subquery) (inlined where used), statements not ended by ';',
    /// SELECT TOP n, "alias = expression" select items, AS 'alias', GETDATE(), GETUTCDATE(), NEWID(),
    /// ISNULL, DATEADD and DATEPART (units HH, hour, minute, ss, DAYOFYEAR, YEAR), and a whole batch
    /// of the form IF EXISTS (query) BEGIN ... END ELSE BEGIN ... END. String literals are left alone.
    /// </summary>
    public static class SqlDialect
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Dictionary<string, string> Units = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "HH", "hour" }, { "hour", "hour" }, { "minute", "minute" }, { "ss", "second" }, { "DAYOFYEAR", "doy" }, { "YEAR", "year" }
        };

        /// <summary>
        /// For an IF EXISTS batch, exists is asked about the converted condition (a parenthesised
        /// query) and only the chosen branch is returned.
        /// </summary>
        public static string ToPostgres(string sql, Func<string, bool> exists)
        {
            var literals = new List<string>();
            var s = Regex.Replace(sql, "'(?:[^']|'')*'", m =>
            {
                literals.Add(m.Value);
                return "\u0001" + (literals.Count - 1) + "\u0002";
            });
            string Restore(string text) => Regex.Replace(text, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);

            var ifExists = Regex.Match(s, @"^\s*IF\s+EXISTS\s*(\(.*?\))\s*BEGIN\b(.*?)\bEND\s+ELSE\s+BEGIN\b(.*)\bEND\s*$", Options);
            if (ifExists.Success)
            {
                var branch = exists(ToPostgres(Restore(ifExists.Groups[1].Value), exists)) ? 2 : 3;
                return ToPostgres(Restore(ifExists.Groups[branch].Value), exists);
            }

            s = Regex.Replace(s, @"\bdbo\.", "", Options);
            s = Regex.Replace(s, @"\bIF\s+OBJECT_ID\s*\(\s*\u0001\d+\u0002\s*\)\s+IS\s+NOT\s+NULL\s+DROP\s+TABLE\s+#(\w+)", "DROP TABLE IF EXISTS $1", Options);
            s = Regex.Replace(s, @"\bINTO\s+#", "INTO TEMP ", Options);
            s = Regex.Replace(s, @"#(?=\w)", "");
            s = InlineVariables(s);
            s = EndStatements(s);
            s = Top(s);
            s = SelectAliases(s);
            s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "LOCALTIMESTAMP", Options);
            s = Regex.Replace(s, @"\bGETUTCDATE\s*\(\s*\)", "(now() AT TIME ZONE 'UTC')", Options);
            s = Regex.Replace(s, @"\bNEWID\s*\(\s*\)", "gen_random_uuid()", Options);
            s = Regex.Replace(s, @"\bISNULL\s*\(", "COALESCE(", Options);
            s = DateFunctions(s);
            s = Regex.Replace(s, "\\bAS\\s+\u0001(\\d+)\u0002", m => "AS \"" + literals[int.Parse(m.Groups[1].Value)].Trim('\'') + "\"", Options);
            return Restore(s);
        }

        private static string InlineVariables(string s)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Match declaration;
            while ((declaration = Regex.Match(s, @"\b(?:DECLARE\s+@(\w+)\s+\w+(?:\s*\(\s*\d+\s*\))?|SET\s+@(\w+))(\s*=\s*)?", Options)).Success)
            {
                var end = declaration.Index + declaration.Length;
                if (declaration.Groups[3].Success)
                {
                    var close = Close(s, end);
                    values[declaration.Groups[1].Success ? declaration.Groups[1].Value : declaration.Groups[2].Value] = s.Substring(end, close + 1 - end);
                    end = close + 1;
                }
                s = s.Remove(declaration.Index, end - declaration.Index);
            }
            return Regex.Replace(s, @"@(\w+)", m => values.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);
        }

        /// <summary>
        /// T-SQL runs statements written one after another; PostgreSQL needs ';' between them.
        /// </summary>
        private static string EndStatements(string s)
        {
            var starts = Regex.Matches(s, @"\b(?:SELECT|UPDATE|INSERT|DELETE|DROP)\b", Options).Cast<Match>().Reverse();
            foreach (var start in starts)
            {
                var before = s.Substring(0, start.Index);
                if (Depth(before) == 0 && before.Trim().Length > 0 && !before.TrimEnd().EndsWith(";"))
                {
                    s = s.Insert(start.Index, ";");
                }
            }
            return s;
        }

        private static string Top(string s)
        {
            Match top;
            while ((top = Regex.Match(s, @"\bSELECT\s+(DISTINCT\s+)?TOP\s+(\d+)\s", Options)).Success)
            {
                var end = top.Index;
                for (var depth = 0; end < s.Length && !(depth == 0 && (s[end] == ')' || s[end] == ';')); end++)
                {
                    depth += s[end] == '(' ? 1 : s[end] == ')' ? -1 : 0;
                }
                s = s.Insert(end, " LIMIT " + top.Groups[2].Value + " ");
                s = s.Remove(top.Index, top.Length).Insert(top.Index, "SELECT " + top.Groups[1].Value);
            }
            return s;
        }

        /// <summary>
        /// Rewrites select items written "alias = expression" as "expression AS alias".
        /// </summary>
        private static string SelectAliases(string s)
        {
            foreach (var select in Regex.Matches(s, @"\bSELECT\b", Options).Cast<Match>().Reverse())
            {
                var start = select.Index + select.Length;
                var end = start;
                for (var depth = 0; end < s.Length; end++)
                {
                    if (depth == 0 && (s[end] == ')' || s[end] == ';' || IsWordAt(s, end, "FROM") || IsWordAt(s, end, "INTO")))
                    {
                        break;
                    }
                    depth += s[end] == '(' ? 1 : s[end] == ')' ? -1 : 0;
                }
                var items = SplitTopLevel(s.Substring(start, end - start))
                    .Select(item => Regex.Replace(item, @"^(\s*(?:DISTINCT\s+)?)(\w+)\s*=(.*?)(\s*)$", "$1$3 AS $2$4", Options));
                s = s.Substring(0, start) + string.Join(",", items) + s.Substring(end);
            }
            return s;
        }

        private static string DateFunctions(string s)
        {
            Match call;
            while ((call = Regex.Match(s, @"\b(DATEADD|DATEPART)\s*\(", Options)).Success)
            {
                var open = call.Index + call.Length - 1;
                var close = Close(s, open);
                var args = SplitTopLevel(s.Substring(open + 1, close - open - 1)).Select(a => DateFunctions(a).Trim()).ToList();
                var unit = Units[args[0]];
                var postgres = call.Groups[1].Value.Equals("DATEADD", StringComparison.OrdinalIgnoreCase)
                    ? $"({args[2]} + ({args[1]}) * interval '1 {unit}')"
                    : $"date_part('{unit}', CAST({args[1]} AS timestamp))";
                s = s.Substring(0, call.Index) + postgres + s.Substring(close + 1);
            }
            return s;
        }

        private static int Depth(string s)
        {
            return s.Count(c => c == '(') - s.Count(c => c == ')');
        }

        private static int Close(string s, int open)
        {
            for (int i = open, depth = 0; i < s.Length; i++)
            {
                depth += s[i] == '(' ? 1 : s[i] == ')' ? -1 : 0;
                if (depth == 0)
                {
                    return i;
                }
            }
            throw new FormatException("Unbalanced parentheses in SQL: " + s);
        }

        private static IEnumerable<string> SplitTopLevel(string s)
        {
            var start = 0;
            for (int i = 0, depth = 0; i < s.Length; i++)
            {
                depth += s[i] == '(' ? 1 : s[i] == ')' ? -1 : 0;
                if (depth == 0 && s[i] == ',')
                {
                    yield return s.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return s.Substring(start);
        }

        private static bool IsWordAt(string s, int i, string word)
        {
            return string.Compare(s, i, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                   && (i == 0 || !IsWordChar(s[i - 1]))
                   && (i + word.Length == s.Length || !IsWordChar(s[i + word.Length]));
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
