// Replacement for the maker's web framework (Calrevel.Web.Data.Sql): builds a SQL WHERE clause from
// optional conditions, quoting values through the data library.
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;

namespace Calrevel.Web.Data.Sql
{
    public class SqlWhereClauseBuilder
    {
        private readonly List<string> _conditions = new List<string>();

        public SqlWhereClauseBuilder Append(string condition)
        {
            _conditions.Add(condition);
            return this;
        }

        /// <summary>
        /// Adds the condition when the flag is set; the value is quoted as a SQL value when
        /// wrapWithBrackets is set, and written as it is otherwise.
        /// </summary>
        public SqlWhereClauseBuilder AppendIf(string format, bool condition, object value, bool wrapWithBrackets = true)
        {
            return condition ? Append(string.Format(format, wrapWithBrackets ? DCEngine.SQLServerStr(value) : value)) : this;
        }

        public SqlWhereClauseBuilder AppendIfParamNotNullOrEmpty(string format, object param, bool wrapWithBrackets = true)
        {
            return AppendIf(format, param != null && param.ToString() != string.Empty, param, wrapWithBrackets);
        }

        public SqlWhereClauseBuilder AppendIfDateNotNull(string format, DateTime? date, bool wrapWithBrackets = true)
        {
            return AppendIf(format, date.HasValue, date, wrapWithBrackets);
        }

        /// <summary>
        /// Adds the condition with the quoted values joined by commas, when there is any value.
        /// </summary>
        public SqlWhereClauseBuilder AppendListIfAny(string format, IEnumerable<string> values)
        {
            var list = values == null ? new List<string>() : values.ToList();
            return AppendIf(format, list.Any(), string.Join(",", list.Select(DCEngine.SQLServerStr)), false);
        }

        public override string ToString()
        {
            return _conditions.Any() ? "WHERE " + string.Join(" AND ", _conditions.Select(c => "(" + c + ")")) : string.Empty;
        }
    }
}
