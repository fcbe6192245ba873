/*
 * Returns attributes used for concepts, either from a supplied site group or from the attribute
 * repository. Repository attributes are filtered by the client application's ClientClass, which is
 * matched against each attribute's sales channels. GetConceptAttributes delegates to
 * GetAttributes; the single-name lookup does its own concept and channel checks.
 */
namespace Calrevel.Connect.Services
{
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Web.Repository;

public class ConceptAttributeService : IConceptAttributeService
{
    private readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;

    private readonly IReadOnlyRepository<Attribute> _attributeRepository;

    public ConceptAttributeService(
        IReadOnlyRepository<Attribute> attributeRepository, IClientApplicationConfigurationService clientApplicationConfigurationService)
    {
        this._attributeRepository = attributeRepository;
        this._clientApplicationConfigurationService = clientApplicationConfigurationService;
    }

    public IEnumerable<Attribute> GetConceptAttributes(SiteGroup siteGroup = null)
    {
        // When a site group is given, its attributes are filtered only by concept use, not by
        // sales channel.
        return this.GetAttributes(true, siteGroup);
    }

    public Attribute GetConceptAttributeDetails(string attributeName)
    {
        // Takes the first concept attribute with this name before checking its channel. If that
        // one is outside the channel the result is null, even when a later attribute with the same
        // name would match.
        var attribute = this._attributeRepository.GetAll().Where(a => a.ShortName == attributeName && a.IsUsedForConcepts).FirstOrDefault();

        var clientClass = this._clientApplicationConfigurationService.ClientClass;
        if (attribute == null || !attribute.SalesChannels.Contains(clientClass))
        {
            return null;
        }
        return attribute;
    }

    private IEnumerable<Attribute> GetAllAttributesInCurrentSalesChannel()
    {
        var clientClass = this._clientApplicationConfigurationService.ClientClass;
        // The client class is compared with each attribute's sales channels, so it acts as the
        // sales channel here.
        var criteria = this._attributeRepository.GetAll().Where(a => a.SalesChannels.Contains(clientClass));
        return criteria;
    }

    private IEnumerable<Attribute> GetAttributes(bool conceptOnly, SiteGroup siteGroup = null)
    {
        IEnumerable<Attribute> attributes;
        if (siteGroup != null)
        {
            // read attributes from site group if it is specified
            attributes = siteGroup.GetConceptAttributes();
            if (!conceptOnly)
            {
                return attributes;
            }

            return attributes.Where(a => a.IsUsedForConcepts);
        }

        // otherwise read all attributes from repo
        var result = GetAllAttributesInCurrentSalesChannel().ToList();
        if (conceptOnly)
        {
            result = result.Where(a => a.IsUsedForConcepts).ToList();
        }

        return result;
    }
}
}
