using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Lookups;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Loyalty.Services
{
    /// <summary>
    /// Converts between loyalty item codes and film identifiers holding both a cinema key (Hopk)
    /// and a head-office code (HoCode).
    /// </summary>
    public class LoyaltyFilmIdentifierTranslationService : ILoyaltyFilmIdentifierTranslationService
    {
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly CachingSingleRepository<FilmLookup> _filmLookupCache;

        public LoyaltyFilmIdentifierTranslationService(
            ILoyaltyItemSettings loyaltyItemSettings,
            CachingSingleRepository<FilmLookup> filmLookupCache)
        {
            _loyaltyItemSettings = loyaltyItemSettings;
            _filmLookupCache = filmLookupCache;
        }

        /// <summary>
        /// Extracts the loyalty item code from a 'LoyaltyFilmIdentifier',
        /// according to the 'LoyaltyItemCodeMatchingScheme' of the 'LoyalyItemSettings'.
        /// </summary>
        /// <param name="loyaltyFilmIdentifier">The LoyaltyFilmIdentifier</param>
        /// <returns>The loyalty item code</returns>
        public string ExtractLoyaltyFilmCode(LoyaltyFilmIdentifier loyaltyFilmIdentifier)
        {
            // The scheme decides which of the two codes the loyalty system uses as its item code.
            var matchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();
            if (matchingScheme == LoyaltyItemCodeMatchingScheme.CinemaCodes)
            {
                //Extract the Hopk code
                var hopkCode = loyaltyFilmIdentifier.Hopk;
                // The cached film list is consulted only when the wanted code is blank and the
                // other one is present; otherwise the stored value is returned as is, possibly
                // null or blank.
                if (string.IsNullOrWhiteSpace(hopkCode) && !string.IsNullOrWhiteSpace(loyaltyFilmIdentifier.HoCode))
                {
                    var film = _filmLookupCache.Get().GetByHoCode(loyaltyFilmIdentifier.HoCode);
                    // An unknown HoCode leaves the blank Hopk as the result.
                    if (film != null)
                    {
                        hopkCode = film.ID;
                    }
                }
                return hopkCode;
            }
            else
            {
                //Extract the HO code
                var hoCode = loyaltyFilmIdentifier.HoCode;
                if (string.IsNullOrWhiteSpace(hoCode) && !string.IsNullOrWhiteSpace(loyaltyFilmIdentifier.Hopk))
                {
                    // Reverse lookup by cinema key to fill a missing head-office code.
                    var film = _filmLookupCache.Get().GetById(loyaltyFilmIdentifier.Hopk);
                    if (film != null)
                    {
                        hoCode = film.HOFilmCode;
                    }
                }
                return hoCode;
            }
        }

        /// <summary>
        /// Creates a 'LoyaltyFilmIdentifier' from a loyalty item code,
        /// according to the 'LoyaltyItemCodeMatchingScheme' of the 'LoyalyItemSettings'.
        ///  </summary>
        /// <param name="loyaltyFilmCode">The loyalty item code</param>
        /// <returns>The loyalty film identifier</returns>
        public LoyaltyFilmIdentifier CreateLoyaltyFilmIdentifier(string loyaltyFilmCode)
        {
            var loyaltyFilmIdentifier = new LoyaltyFilmIdentifier();
            var matchingScheme = _loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme();
            //Populate the default iten identifier
            if (matchingScheme == LoyaltyItemCodeMatchingScheme.CinemaCodes)
            {
                // Under cinema codes the given code is the Hopk, and the HoCode is added only if
                // the film is found in the cache.
                loyaltyFilmIdentifier.Hopk = loyaltyFilmCode;
                //Attempt to populate the secondary item identifier (HoCode)
                var film = _filmLookupCache.Get().GetById(loyaltyFilmIdentifier.Hopk);
                if (film != null)
                {
                    loyaltyFilmIdentifier.HoCode = film.HOFilmCode;
                }
            }
            else
            {
                // Under the head-office scheme no lookup is done, so Hopk stays unset.
                loyaltyFilmIdentifier.HoCode = loyaltyFilmCode;
            }
            return loyaltyFilmIdentifier;
        }
    }
}
