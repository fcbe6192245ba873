/*
 * Answers cinema questions for the service layer. It combines cinemas from the read-only
 * repository with system configuration, seating settings, gift store settings and an access check
 * on server names. The lookup methods return cinemas or flags. The Load methods return nothing and
 * replace a collection on the cinema they are given. MapLoyaltyCinemas writes a Connect cinema ID
 * onto each loyalty transaction it can match.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Calrevel.Web.Repository;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.GiftStore;
using Calrevel.Web.Domain;
using Calrevel.Connect.SecurityBehaviours;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// The same repository instance goes to the DomainService base and to _cinemaRepository, so
    /// both read the same cinema source.
    /// </summary>
    public class CinemaService : DomainService<Cinema>, ICinemaService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IGetAllRepository<ScheduledFilm> _movieRepository;
        private readonly IAttributeService _attributeService;
        private readonly IConnectSeatingSettings _seatingSettings;
        private readonly IGiftStoreSettings _giftStoreSettings;
        private readonly IAllowAccessToCinemaServerNameBehaviour _allowAccessToCinemaServerNameBehaviour;
        private readonly ICinemaOperatorRepository _cinemaOperatorRepository;

        public CinemaService(
            IConfigurationService configurationService,
            IReadOnlyRepository<Cinema> cinemaRepository,
            IGetAllRepository<ScheduledFilm> movieRepository,
            IAttributeService attributeService,
            IConnectSeatingSettings seatingSettings,
            IGiftStoreSettings giftStoreSettings,
            IAllowAccessToCinemaServerNameBehaviour allowAccessToCinemaServerNameBehaviour,
            ICinemaOperatorRepository cinemaOperatorRepository)
            : base(cinemaRepository)
        {
            _configurationService = configurationService;
            _cinemaRepository = cinemaRepository;
            _movieRepository = movieRepository;
            _attributeService = attributeService;
            _seatingSettings = seatingSettings;
            _giftStoreSettings = giftStoreSettings;
            _allowAccessToCinemaServerNameBehaviour = allowAccessToCinemaServerNameBehaviour;
            _cinemaOperatorRepository = cinemaOperatorRepository;
        }

        /// <summary>
        /// SingleOrDefault returns null when no cinema is flagged as a gift store. It throws
        /// InvalidOperationException when two or more are flagged.
        /// </summary>
        public Cinema GetGiftStore()
        {
            var giftStoreCinemas = _cinemaRepository
                .GetAll()
                .Where(c => c.IsGiftStore)
                .ToList();

            return giftStoreCinemas.SingleOrDefault();
        }

        /// <summary>
        /// All and None ignore the cinema, so they work even for a null cinema. Selected reads the
        /// cinema's own flag, so a null cinema throws there. ConfigurationService turns
        /// unrecognised setting strings into All, so with it the default branch is reached only by
        /// an enum value outside these three.
        /// </summary>
        public bool IsCinemaPrintAtHomeAllowed(Cinema cinema)
        {
            switch (_configurationService.PrintAtHomeSites)
            {
                case PrintAtHomeSites.All:
                    return true;
                case PrintAtHomeSites.Selected:
                    return cinema.AllowPrintAtHomeBookings;
                case PrintAtHomeSites.None:
                    return false;
                default:
                    throw new Exception(string.Format("Unrecognized PrintAtHomeSites value: {0}.", _configurationService.PrintAtHomeSites));
            }
        }

        /// <summary>
        /// The closed set is matched against the cinema's ID. ConfigurationService returns an empty
        /// set, so with it this is false for every non-null cinema.
        /// </summary>
        public bool IsCinemaClosedForSales(Cinema cinema)
        {
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema");
            }

            var closedCinemaCollection = _configurationService.CinemasClosedForSales;
            var isCinemaClosed = closedCinemaCollection.Contains(cinema.ID);

            return isCinemaClosed;
        }

        /// <summary>
        /// The result depends on the caller's access. With access, the repository query comes back
        /// untouched. Without access, every cinema is materialised, copied, and has ServerName
        /// cleared before being returned.
        /// </summary>
        public IQueryable<Cinema> GetCinemas()
        {
            var fullCinemaList = _cinemaRepository.GetAll();

            // if user doesn't have access to cinema server names then return copies of the cinemas with null server names
            if(_allowAccessToCinemaServerNameBehaviour.HasAccess())
            {
                return fullCinemaList;
            }

            // ToList loads the whole cinema set first, because List.ForEach needs a list.
            // AsQueryable then only wraps that in-memory list, so later query operators run over
            // objects, not against the repository.
            var shallowCopiedCinemaList = fullCinemaList.Select(c => c.ShallowCopy()).ToList();
            shallowCopiedCinemaList.ForEach(c => c.ServerName = null);

            return shallowCopiedCinemaList.AsQueryable();
        }

        /// <summary>
        /// A null filter starts from every cinema, and a site group starts from that group's
        /// cinemas only. Gift stores are then removed unless display is turned on. Example: a group
        /// of three cinemas, one a gift store, with DisplayGiftStores off, yields two.
        /// </summary>
        public IEnumerable<Cinema> GetCinemasForDisplay(SiteGroup siteGroupFilter = null)
        {
            IQueryable<Cinema> cinemas;

            // apply siteGroup filtering, if specified
            if(siteGroupFilter == null)
            {
                cinemas = _cinemaRepository.GetAll();
            }
            else
            {
                // avoid cast exception from null being cast to IQueryable
                if(siteGroupFilter.Cinemas == null)
                {
                    // A group whose Cinemas is null yields an empty result, not every cinema.
                    return Enumerable.Empty<Cinema>();
                } 

                cinemas = siteGroupFilter.Cinemas.AsQueryable();
            }

            // remove gift store based on configuration
            if (!_giftStoreSettings.DisplayGiftStores)
            {
                // This reads the flag from the gift store settings, not from
                // IConfigurationService.
                cinemas = cinemas.Where(c => !(c.IsGiftStore));
            }

            return cinemas.AsEnumerable();
        }

        public void LoadFilmsForCinema(Cinema cinema)
        {
            // ScheduledFilms is replaced, not appended to. A cinema with no films gets an empty
            // list.
            cinema.ScheduledFilms = _movieRepository.GetAll().Where(f => f.CinemaId == cinema.ID).ToList();
        }

        public void LoadConceptAttributesForCinema(Cinema cinema)
        {
            // Only attributes marked IsUsedForConcepts are kept on the cinema.
            cinema.ConceptAttributes = _attributeService.GetAttributesForCinema(cinema).Where(a => a.IsUsedForConcepts).ToList();
        }

        public void LoadCinemaOperatorsForCinema(Cinema cinema)
        {
            cinema.CinemaOperators = _cinemaOperatorRepository.GetOperatorsByCinemaId(cinema.ID).ToList();
        }

        /// <summary>
        /// Three settings can each turn automatic allocation on. It is refused only when sofa
        /// automation is off and sofa seats are displayed both globally and for this cinema.
        /// Example: automation off, global display on, cinema display off gives true.
        /// </summary>
        public bool CinemaAllowsAutomaticSeatAllocation(Cinema cinema)
        {
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema");
            }

            if (_seatingSettings.AutomateSeatSelectionForSofaSeating)
            {
                return true;
            }

            if (!_seatingSettings.DisplaySofaSeats)
            {
                return true;
            }

            if (!cinema.DisplaySofaSeats)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update each transaction's Cinema to the connect cinema instead of the loyalty cinema.
        /// </summary>
        public void MapLoyaltyCinemas(List<MemberTransaction> memberTransactions)
        {
            // Cinemas are read once per call and matched in memory, so a large transaction list
            // causes no extra repository reads. A transaction with no matching LoyaltyCode keeps
            // its ConnectCinemaId. If two cinemas share a code, the first one in the list wins.
            var cinemas = _cinemaRepository.GetAll().ToList();

            foreach (var transaction in memberTransactions)
            {
                var cinema = cinemas.FirstOrDefault(c => c.LoyaltyCode == transaction.CinemaId);

                if(cinema != null)
                {
                    transaction.ConnectCinemaId = cinema.ID;
                }
            }
        }
    }
}
