/*
 * Loads the concession items a cinema sells and prepares them for display, either as one flat list
 * or grouped into tabs with alternates and package child items attached. Both public methods read
 * the same app id, client id and loyalty item-code matching flag, and query the item repository
 * with the current user session id. They then pass the results through one shared filter that
 * drops recognition items costing points, and load translations onto the items that remain. The
 * tabbed path also fetches alternates and package child items for the cinema and links them to
 * items by parent id.
 */
using System;
using System.Linq;
using Calrevel.Web;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Configuration;
using System.Collections.Generic;
using Calrevel.Connect.TranslationLoaders;

namespace Calrevel.Connect.Services
{
    public class ConcessionItemService : IConcessionItemService
    {
        private readonly IUserSessionService _userSessionService;
        private readonly IConcessionItemRepository _concessionItemRepository;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly IConcessionItemAlternatesRepository _concessionItemAlternatesRepository;
        private readonly IConcessionItemPackageRepository _concessionItemPackageRepository;
        /// <summary>
        /// Used only as a statement on the filtered list, so any value it returns is discarded and
        /// the methods return the same item objects they passed to it.
        /// </summary>
        private readonly IEntityTranslationsLoader<ConcessionItem> _concessionItemTranslationLoader;

        public ConcessionItemService(IUserSessionService userSessionService, IConcessionItemRepository concessionItemRepository,
                                     IClientApplicationIdentifiers clientApplicationIdentifiers, IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, 
                                     ILoyaltyItemSettings loyaltyItemSettings, IConcessionItemAlternatesRepository concessionItemAlternatesRepository, 
                                     IConcessionItemPackageRepository concessionItemPackageRepository, IEntityTranslationsLoader<ConcessionItem> concessionItemTranslationLoader)
        {
            _userSessionService = userSessionService;
            _concessionItemRepository = concessionItemRepository;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
            _loyaltyItemSettings = loyaltyItemSettings;
            _concessionItemAlternatesRepository = concessionItemAlternatesRepository;
            _concessionItemPackageRepository = concessionItemPackageRepository;
            _concessionItemTranslationLoader = concessionItemTranslationLoader;
        }

        /// <summary>
        /// Returns the cinema's items as a filtered, translated list. A null cinema throws
        /// ArgumentNullException before any repository or session call.
        /// </summary>
        public IEnumerable<ConcessionItem> GetAllConcessionsForCinema(Cinema cinema)
        {
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema");
            }

            string appId = _databaseConnectionIdentifiers.AppId;
            string clientId = _clientApplicationIdentifiers.ClientId;
            bool useHOCodesForItemCodeMatching = _loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching;

            IEnumerable<ConcessionItem> concessionItems = _concessionItemRepository.GetConcessionItems(appId, useHOCodesForItemCodeMatching, cinema.ID, clientId, _userSessionService.GetUserSessionId());

            // Filtering runs before translation, so translations are loaded only for items that
            // will be returned. The filter also turns the sequence into a List, so the repository
            // result is enumerated once.
            concessionItems = FilterUnsupportedConcessions(concessionItems);

            _concessionItemTranslationLoader.LoadLanguageForEntities(concessionItems);

            return concessionItems;
        }

        /// <summary>
        /// Unlike the flat path, this uses the repository call that allows duplicate items, then
        /// groups the filtered items into tabs and attaches alternates and package children to
        /// every item.
        /// </summary>
        public IEnumerable<ConcessionTab> GetConcessionsForCinemaGroupedByTabs(Cinema cinema)
        {
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema");
            }

            string appId = _databaseConnectionIdentifiers.AppId;
            string clientId = _clientApplicationIdentifiers.ClientId;
            bool useHOCodesForItemCodeMatching = _loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching;

            // The list is materialised here, so the objects grouped into tabs are the same objects
            // the loops below update.
            var concessionItems = _concessionItemRepository
                .GetConcessionItemsAllowDuplicates(appId, useHOCodesForItemCodeMatching, cinema.ID, clientId, _userSessionService.GetUserSessionId())
                .ToList();

            concessionItems = FilterUnsupportedConcessions(concessionItems);

            _concessionItemTranslationLoader.LoadLanguageForEntities(concessionItems);

            // The tab query is deferred and is not run inside this method, so it groups the list
            // again on each enumeration. Tabs are ordered by ascending TabId, and each tab takes
            // its name from its first item: items with TabId 2, 1, 2 give tab 1 and then tab 2
            // with two items.
            var tabs = concessionItems.GroupBy(parent => parent.TabId)
                                      .OrderBy(group => group.Key)
                                      .Select(group => new ConcessionTab
                                      {
                                          Id = group.Key,
                                          Name = group.First().TabName,
                                          ConcessionItems = group.ToList()
                                      });

            IEnumerable<ConcessionItemAlternate> concessionItemAlternates = _concessionItemAlternatesRepository.GetConcessionItemAlternates(cinema.ID);

            // Builds a lookup from parent item id to its alternates, with each list sorted by
            // Sequence: alternates of one parent with Sequence 3 and 1 are stored as [1, 3].
            Dictionary<string, List<ConcessionItemAlternate>> concessionItemAlternateDictionary = concessionItemAlternates
                .GroupBy(alternate => alternate.ParentItemId)
                .ToDictionary(group => group.Key, group => group.OrderBy(child => child.Sequence).ToList());

            IEnumerable<ConcessionPackageChildItem> preferredPackageProducts = _concessionItemPackageRepository.GetConcessionPackageChildItems(cinema.ID);

            Dictionary<string, List<ConcessionPackageChildItem>> preferredPackageProductDictionary = preferredPackageProducts
                .GroupBy(packageChildItem => packageChildItem.ParentItemId)
                .ToDictionary(group => group.Key, group => group.OrderBy(child => child.Sequence).ToList());

            foreach (ConcessionItem concessionItem in concessionItems)
            {
                // GetValueOrDefault gives null when a parent has no entry, so items without
                // alternates or package children get null rather than an empty list.
                concessionItem.AlternateItems = concessionItemAlternateDictionary.GetValueOrDefault(concessionItem.Id);
                concessionItem.PackageChildItems = preferredPackageProductDictionary.GetValueOrDefault(concessionItem.Id);
            }

            // Package child items look up their own alternates by their Id in the same dictionary,
            // so an alternate's parent can be either a top-level item or a package child.
            foreach (ConcessionPackageChildItem preferredPackageProduct in preferredPackageProducts)
            {
                preferredPackageProduct.AlternateItems = concessionItemAlternateDictionary.GetValueOrDefault(preferredPackageProduct.Id);
            }
            // Callers that enumerate the returned tabs see items that already have their
            // alternates and package children set.
            return tabs;
        }

        /// <summary>
        /// Keeps an item unless it is a recognition with a points cost above zero. A recognition
        /// costing 50 points is dropped, a recognition costing 0 is kept, and every non-recognition
        /// item is kept.
        /// </summary>
        private static List<ConcessionItem> FilterUnsupportedConcessions(IEnumerable<ConcessionItem> concessionItems)
        {
            return concessionItems.Where(c => !c.IsRecognition || !(c.RecognitionPointsCost > 0)).ToList();
        }
    }
}
