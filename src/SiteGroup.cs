/*
 * Named group of cinemas, optionally restricted to one client, that can list the distinct concept
 * attributes across its cinemas.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calrevel.Web.Domain;

    public class SiteGroup : IIdentifiable
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string AreaCode { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// Any non-null ClientId, even an empty one, marks the group as client-only.
        /// </summary>
        public bool IsOnlyAvailableToClient { get { return (ClientId != null); } }

        public ICollection<Cinema> Cinemas { get; set; }

        public IEnumerable<Attribute> GetConceptAttributes()
        {
            // A null or empty cinema list yields an empty sequence.
            if (Cinemas == null || !Cinemas.Any()) return Enumerable.Empty<Attribute>();
            // Distinct applies the attribute type's default equality.
            return Cinemas.SelectMany(c => c.ConceptAttributes).Distinct();
        }
    }
}
