/*
 * Answers whether customer ratings are enabled by loading every CustomerRatingType and checking
 * that a matching type is active and allows comments, scores or either. The average ratings switch
 * comes from the single LoyaltySettings record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltyCustomerRatingSettings : ILoyaltyCustomerRatingSettings
	{
		private readonly IGetSingleRepository<LoyaltySettings> _loyaltySettingsRepository;
		private readonly IGetAllRepository<CustomerRatingType> _customerRatingTypeRepository;

		public LoyaltyCustomerRatingSettings(IGetAllRepository<CustomerRatingType> customerRatingTypeRepository, IGetSingleRepository<LoyaltySettings> loyaltySettingsRepository)
		{
			_customerRatingTypeRepository = customerRatingTypeRepository;
			_loyaltySettingsRepository = loyaltySettingsRepository;
		}

		public bool DisplayAverageCustomerRatings
		{
			get { return _loyaltySettingsRepository.Get().DisplayAverageCustomerRatings; }
		}

		public bool AreAnyRatingsEnabledForRatingTypes(IEnumerable<string> ratingTypes)
		{
			if (ratingTypes == null) { return false; }
			// Null means false. A rating type matches through ratingTypes.Contains, so case
			// handling depends on the sequence passed in, not on the OrdinalIgnoreCase used below.
			return _customerRatingTypeRepository.GetAll().ToList().Any(r => ratingTypes.Contains(r.RatingType) && r.IsActive && (r.AllowComment || r.AllowScoreRating));
		}

		public bool AreScoresEnabledForRatingType(string ratingType)
		{
			if (ratingType == null) { throw new ArgumentNullException("ratingType"); }
			// A null argument throws. A rating type matches ignoring case, so "film" finds "Film",
			// but only an active type that allows score rating counts.
			return _customerRatingTypeRepository.GetAll().ToList().Any(r => r.RatingType.Equals(ratingType, StringComparison.OrdinalIgnoreCase) && r.IsActive && r.AllowScoreRating);
		}

		public bool AreCommentsEnabledForRatingType(string ratingType)
		{
			if (ratingType == null) { throw new ArgumentNullException("ratingType"); }
			return _customerRatingTypeRepository.GetAll().ToList().Any(r => r.RatingType.Equals(ratingType, StringComparison.OrdinalIgnoreCase) && r.IsActive && r.AllowComment);
		}
	}
}
