/*
 * Turns raw loyalty reference data into the typed lookup lists and settings objects used by the
 * loyalty code. Most lists come from named data elements whose fields carry an ID, a text and an
 * alternate text, and one generic helper maps them. Clubs and rating types use dedicated
 * collections when those are present. Settings and member-field flags read only the second field
 * of a named element and treat "Y", in any case, as true. Most returned sequences are deferred
 * LINQ queries, so enumerating them again rereads the reference data.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings;
using System;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Loyalty
{
	public class BaseData
	{
		/// <summary>
		/// Every getter reads through this instance and nothing is cached here, so each call
		/// reflects the current contents.
		/// </summary>
		private readonly LoyaltyReferenceData _referenceData;

		public BaseData(LoyaltyReferenceData referenceData)
		{
			_referenceData = referenceData;
		}

		public List<CustomerRatingType> GetCustomerRatingTypes()
		{
		    var ratingTypes = _referenceData.CustomerRatingTypes;

            // A missing collection gives an empty list rather than null. ID is never copied, so it
            // stays unset on every result.
            if (ratingTypes == null)
		    {
                return new List<CustomerRatingType>();
		    }

			// ToList builds the list immediately, unlike the deferred sequences the other getters
			// return.
			return ratingTypes.Select(c => new CustomerRatingType
			{
			    RatingType = c.RatingType, 
                AllowComment = c.AllowComment, 
                AllowScoreRating = c.AllowScoreRating, 
                IsActive = c.IsActive
			}).ToList();
		}
		
		internal IEnumerable<Club> GetClubs()
		{
			var clubs = _referenceData.Clubs;

			// Without the dedicated club collection, clubs come from the generic "Club" element,
			// which gives only ID and names, with no language tag or translations.
			if (clubs == null)
			{
				return MapKeyValuePair<Club>("Club");
			}

		    return clubs.Select(c => new Club
		    {
		        ID = c.Id,
		        PrimaryLanguageTag = c.PrimaryLanguageCode,
		        Name = c.Name,
		        NameAlt = c.NameAlt,
		        NameTranslations = c.NameTranslations.Select(MapTranslation).ToList()
		    });
		}

		/// <summary>
		/// Cinemas, genres, education levels, occupations and income ranges always come from their
		/// named elements, and a missing element gives an empty sequence.
		/// </summary>
		internal IEnumerable<LoyaltyCinema> GetLoyaltyCinemas()
		{
			return MapKeyValuePair<LoyaltyCinema>("Cinema");
		}
		
		internal IEnumerable<Genre> GetGenres()
		{
			return MapKeyValuePair<Genre>("Genre");
		}
		
		internal IEnumerable<EducationLevel> GetEducationLevels()
		{
			return MapKeyValuePair<EducationLevel>("EducationLevel");
		}
		
		internal IEnumerable<Occupation> GetOccupations()
		{
			return MapKeyValuePair<Occupation>("Occupation");
		}
		
		internal IEnumerable<IncomeRange> GetIncomeRanges()
		{
			return MapKeyValuePair<IncomeRange>("IncomeRange");
		}
		
		internal IEnumerable<MembershipProgram> GetMembershipPrograms()
		{
			// Each program's club is looked up in the "Club" element's fields, not in the
			// collection GetClubs prefers. The club list is rebuilt for each program, and Club is
			// null when no ID equals the program's ClubId.
			return _referenceData.Programs
								 .Select(p => new { p, clubs = MapKeyValuePair<Club>("Club")})
								 .Select(a => new MembershipProgram
			        {
			        	ID = a.p.Id,
						ClubId = a.p.ClubId,
						Club = a.clubs.FirstOrDefault(c => c.ID == a.p.ClubId),
						Name = a.p.Name,
						RenewItemId = a.p.RenewItemId,
						ActivateItemId = a.p.ActivateItemId,
						LevelId = a.p.LevelId,
						RenewalPeriod = a.p.RenewalPeriod,
						RenewalPeriodUnit = a.p.RenewalPeriodUnit
			        });
		}

		public IEnumerable<MemberLevel> GetMemberLevels()
		{
			return _referenceData.Levels;
		}

		public MemberLevel GetMemberLevelForProgram(MembershipProgram program)
		{
			// A club-specific level wins. For a program with ClubId C1 and LevelId L2, a level
			// matching both is returned. Only when there is none is a level marked available for
			// all clubs with LevelId L2 used, and null is returned if neither exists.
			var level = GetMemberLevels()
							.FirstOrDefault(l => l.ClubId == program.ClubId && l.LevelId == program.LevelId);
			
						  if (level == null)
						  {
						  	level = GetMemberLevels()
						  			.FirstOrDefault(l => l.IsAvailableForAllClubs && l.LevelId == program.LevelId);
						  }

			return level;
		}
		
		internal IEnumerable<Preference> GetPreferences()
		{
			// Here GroupIDValue is the preference's type ID, which links it to the entries from
			// GetPreferenceTypes.
			return GetFields("Preference")
					.Select(field =>
					        new Preference
					        {
					        	ID = field.IDValue,
					        	Name = field.TextValue,
					        	NameAlt = field.TextValueAlt,
					        	PreferenceTypeId = field.GroupIDValue,
					        });
		}

		internal IEnumerable<PreferenceType> GetPreferenceTypes()
		{
			// For types, GroupIDValue holds the selection limit instead. "3" gives MaxSelection 3,
			// while "0", a negative number or non-numeric text gives null, because a null int?
			// never compares greater than 0.
			return GetFields("PreferenceType")
					.Select(field => new { field = field, maxValue = TryParse(field.GroupIDValue) })
					.Select(a => new PreferenceType
					        {
					        	ID = a.field.IDValue,
					        	Name = a.field.TextValue,
					        	NameAlt = a.field.TextValueAlt,
					        	MaxSelection = a.maxValue > 0 ? a.maxValue : default(int?),
					        });
		}

		public LoyaltySettings GetSettings()
		{
			// A missing element or parameter makes a flag false and a parsed number null. The
			// parameter name differs by element: most use "Value", while others use "PinRequired"
			// or "DisplayAverageRating".
			return new LoyaltySettings
			       	{
			       	 	AllowUserPreferenceSelection = GetBool("EnableClientPreferenceTypes", "Value"),
			       	 	AllowMultiplePreferredComplexes =  GetBool("MultiplePreferredComplexesSupported", "Value"),
			       	 	AllowSignInToMultipleMemberships = _referenceData.WebShowMembershipList,
			       	 	IsPinNumberRequired = GetBool("PinNumberRequired", "PinRequired"),
			       	 	NumOfMonthsBeforePointsExpiry = _referenceData.PointsValidityPeriod,
                        LimitInDaysForUncollectedUnpaidBookings = TryParse(GetValue("TimeLimitForUncollectedBookings", "Value")),
						ThresholdNumberOfUncollectedUnpaidBookings = TryParse(GetValue("ThresholdNumberOfUncollectedBookings", "Value")),
				       	DisplayAverageCustomerRatings = GetBool("CustomerRating", "DisplayAverageRating")
			       	};
		}

		internal MemberFieldsSettings GetMemberFieldsSettings()
		{
			// A flag stays null when its element or matching field is absent. The exception is
			// display of first name, last name, phone, address and email, which default to true.
			// Edit and display flags both match a field named "Enabled", each on its own element.
			return new MemberFieldsSettings
			{
				RequiredFields = new MemberFieldFlags
				{
					FirstName = GetFieldRequired("ReqdFirstName"),
					LastName = GetFieldRequired("ReqdLastName"),
					Phone = GetFieldRequired("ReqdPhone"),
					Address = GetFieldRequired("ReqdAddress"),
					Email = GetFieldRequired("ReqdEmail"),
					NationalId = GetFieldRequired("ReqdNationalID"),
					ExternalId = GetFieldRequired("ReqdExternalID"),
					Birthday = GetFieldRequired("ReqdBirthday"),
				},

				EditFields = new MemberFieldFlags
				{
					FirstName = GetFieldUpdatable("UpdateFirstName"),
					LastName = GetFieldUpdatable("UpdateLastName"),
					Phone = GetFieldUpdatable("UpdatePhone"),
					Address = GetFieldUpdatable("UpdateAddress"),
					Email = GetFieldUpdatable("UpdateEmail"),
					NationalId = GetFieldUpdatable("UpdateNationalID"),
					ExternalId = GetFieldUpdatable("UpdateExternalID"),
					Birthday = GetFieldUpdatable("UpdateBirthday"),
				},

				DisplayFields = new MemberFieldFlags
				{
					FirstName = GetFieldDisplayed("DisplayFirstName", true),
					LastName = GetFieldDisplayed("DisplayLastName", true),
					Phone = GetFieldDisplayed("DisplayPhone", true),
					Address = GetFieldDisplayed("DisplayAddress", true),
					Email = GetFieldDisplayed("DisplayEmail", true),
					NationalId = GetFieldDisplayed("DisplayNationalID"),
					ExternalId = GetFieldDisplayed("DisplayExternalID"),
					Birthday = GetFieldDisplayed("DisplayBirthday"),					
				}
			};
		}

		#region Field Accessors

		/// <summary>
		/// The constraint lets ID, Name and NameAlt be set on any LoyaltyKeyValuePair subtype
		/// created through its parameterless constructor.
		/// </summary>
		private IEnumerable<TEntity> MapKeyValuePair<TEntity>(string name) where TEntity : LoyaltyKeyValuePair, new()
		{
			return GetFields(name).Select(field => new TEntity
			{
				ID = field.IDValue,
				Name = field.TextValue,
				NameAlt = field.TextValueAlt
			});

		}

		/// <summary>
		/// Only the second field (index 1) is read, and only when its IDName matches valueName; its
		/// IDValue counts as true only for "Y", any case. An element with fewer than two fields
		/// gives the default.
		/// </summary>
		private bool? GetMemberFieldFlag(string dataItemName, string valueName, bool? defaultValue = null)
		{
			var item = _referenceData.GetDataElement(dataItemName);

			if (item == null || item.Fields.Count <= 1)
			{
				return defaultValue;
			}

			var field = (LoyaltyReferenceData.LoyaltyReferenceDataElement.LoyaltyReferenceDataElementField)item.Fields[1];

			if (field != null && string.Equals(field.IDName, valueName, StringComparison.InvariantCultureIgnoreCase))
			{
				return string.Equals(field.IDValue, "Y", StringComparison.InvariantCultureIgnoreCase);
			}

			return defaultValue;
		}

		/// <summary>
		/// Only the core contact fields pass a true default, so they are displayed unless
		/// configured otherwise.
		/// </summary>
		private bool? GetFieldDisplayed(string dataItemName, bool? defaultValue = null)
		{
			return GetMemberFieldFlag(dataItemName, "Enabled", defaultValue);
		}

		private bool? GetFieldRequired(string dataItemName)
		{
			return GetMemberFieldFlag(dataItemName, "Required");
		}

		private bool? GetFieldUpdatable(string dataItemName)
		{
			return GetMemberFieldFlag(dataItemName, "Enabled");
		}

		private string GetValue(string dataItemName, string paramName)
		{
			var item = _referenceData.GetDataElement(dataItemName);

			if (item == null || item.Fields.Count <= 1)
			{
				return null;
			}

			// As with the flag reader, only the second field is consulted, and one field or none
			// gives null.
			var field = (LoyaltyReferenceData.LoyaltyReferenceDataElement.LoyaltyReferenceDataElementField)item.Fields[1];

			// The name is compared ordinally, ignoring case, against IDName, then TextName, then
			// GroupIDName. The first match returns its paired value; for example, "Value" matching
			// TextName returns TextValue.
			Predicate<string> match = name => string.Equals(name, paramName, StringComparison.OrdinalIgnoreCase);

			return match(field.IDName) ? field.IDValue
				: match(field.TextName) ? field.TextValue
				: match(field.GroupIDName) ? field.GroupIDValue
				: null;
		}

		private bool GetBool(string dataItemName, string paramName)
		{
			var value = GetValue(dataItemName, paramName);

			if (value == null)
			{
				return false;
			}

			// Any other text, such as "Yes" or "1", counts as false.
			return string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase); 
		}

		private IEnumerable<LoyaltyReferenceData.LoyaltyReferenceDataElement.LoyaltyReferenceDataElementField> GetFields(string name)
		{
			var item = _referenceData.GetDataElement(name);

			// OfType keeps only entries of the field type and skips nulls, so callers never see
			// other entry kinds.
			return item == null 
				? Enumerable.Empty<LoyaltyReferenceData.LoyaltyReferenceDataElement.LoyaltyReferenceDataElementField>() 
				: item.Fields.OfType<LoyaltyReferenceData.LoyaltyReferenceDataElement.LoyaltyReferenceDataElementField>();
		}

		private static int? TryParse(string s)
		{
			int i;
			// Null, empty or non-numeric input gives null instead of throwing: "12" gives 12,
			// while "12a" gives null.
			return int.TryParse(s, out i) ? i : default(int?);
		}

		#endregion

		private Calrevel.Web.Language.Translation MapTranslation( Calrevel.Loyalty.Interpreter.Translation translation )
		{
			// Copies the language code into LanguageTag and the text unchanged.
			var newTranslation = new Calrevel.Web.Language.Translation
			{
				LanguageTag = translation.LanguageCode,
				Text = translation.Text,
			};

			return newTranslation;
		}
	}
}
