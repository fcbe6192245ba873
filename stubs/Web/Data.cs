// Replacement for the maker's web framework (Calrevel.Web.Data): loaders of properties that a
// query does not fill by itself.
using System;
using System.Data.Services.Client;
using System.Linq;
using System.Linq.Expressions;

namespace Calrevel.Web.Data
{
    public interface IPropertyLoader<T>
    {
        /// <summary>
        /// The query with the properties on the path ("Sessions/Attributes") loaded too.
        /// </summary>
        IQueryable<T> Load(IQueryable<T> query, string propertyPath);

        IQueryable<T> Load<TProperty>(IQueryable<T> query, Expression<Func<T, TProperty>> property);
    }

    /// <summary>
    /// Loads the properties of an OData query by expanding them in the same request; a query that
    /// is not an OData one is handed back as it is.
    /// </summary>
    public class DataServicePropertyLoader<T> : IPropertyLoader<T>
    {
        public IQueryable<T> Load(IQueryable<T> query, string propertyPath)
        {
            var dataServiceQuery = query as DataServiceQuery<T>;
            return dataServiceQuery == null ? query : dataServiceQuery.Expand(propertyPath);
        }

        /// <summary>
        /// The property path is read from the expression: mp => mp.Club expands "Club".
        /// </summary>
        public IQueryable<T> Load<TProperty>(IQueryable<T> query, Expression<Func<T, TProperty>> property)
        {
            var path = property.Body.ToString().Substring(property.Parameters[0].Name.Length + 1).Replace('.', '/');
            return Load(query, path);
        }
    }
}
