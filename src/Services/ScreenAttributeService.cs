/*
 * Attaches screen attributes to cinemas. It reads every screen attribute and every attribute
 * record, and keeps only the screen attributes whose ShortName matches an attribute. It copies the
 * concept flag, both descriptions and the display priority from that attribute onto each one. It
 * then gives each cinema its own attributes, ordered by priority, changing the passed cinemas in
 * place.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Extensions;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Service for handling <see cref="ScreenAttribute"/> related business logic
    /// </summary>
    public class ScreenAttributeService : IScreenAttributeService
    {
        private readonly IReadOnlyRepository<ScreenAttribute> _screenAttributeRepository;
        private readonly IReadOnlyRepository<Attribute> _attributeRepository;

        public ScreenAttributeService(IReadOnlyRepository<ScreenAttribute> screenAttributeRepository, IReadOnlyRepository<Attribute> attributeRepository)
        {
            _screenAttributeRepository = screenAttributeRepository;
            _attributeRepository = attributeRepository;
        }

        public void LoadScreenAttributesForCinemas(IEnumerable<Cinema> cinemas)
        {
            var screenAttributes = _screenAttributeRepository.GetAll().ToList();
            // ToDictionary throws on a repeated ShortName, so any duplicates must already be gone
            // after the Distinct step.
            var attributes = _attributeRepository.GetAll().ToList().Distinct(new AttributeNameComparer()).ToDictionary(a => a.ShortName);
            // Dropping unmatched entries here is what lets the dictionary indexer in the loop
            // below run without a missing-key exception.
            screenAttributes.RemoveAll(sa => !attributes.ContainsKey(sa.ShortName));

            // The lookup holds the same objects the loop below fills in, so building it before the
            // loop still yields enriched attributes.
            var screenAttributesByCinemaIds = screenAttributes.ToLookup(sa => sa.CinemaId);

            foreach (var screenAttribute in screenAttributes)
            {
                var matchingAttribute = attributes[screenAttribute.ShortName];

                screenAttribute.IsConcept = matchingAttribute.IsUsedForConcepts;
                screenAttribute.Description = matchingAttribute.Description;
                screenAttribute.DescriptionAlt = matchingAttribute.AltDescription;
                screenAttribute.DisplayPriority = matchingAttribute.DisplayPriority;
            }

            foreach (var cinema in cinemas)
            {
                // A cinema with no screen attributes gets an empty list, because a lookup returns
                // an empty sequence for an unknown key.
                var attributesForCinema = screenAttributesByCinemaIds[cinema.ID];
                cinema.ScreenAttributes = attributesForCinema.OrderBy(sa => sa.DisplayPriority).ToList();
            }
        }
    }
}
