// Replacement for the maker's web framework (Calrevel.Web.Data): loaders of properties that a
// query does not fill by itself.
using System;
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
}
