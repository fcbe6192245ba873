/*
 * Holds the attribute query filters; CachingAttributeRepository serializes them to JSON to build
 * its cache key.
 */
#region

using System.Collections.Generic;

#endregion

// ReSharper disable CheckNamespace
namespace Calrevel.Connect.Repositories
{
    public class AttributeQueryOptions
    {
        public string CinemaId { get; set; }
        public IEnumerable<string> CinemaIds { get; set; }
        public object AttributeId { get; set; }
    }
}
