/*
 * Describes an alternate for the concession item named by ParentItemId, with a sequence number,
 * head office codes and a price in cents, and builds display texts from its description fields.
 */
using System.Collections.Generic;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class ConcessionItemAlternate
	{
		public string ParentItemId { get; set; }
		public int Sequence { get; set; }
		public string Id { get; set; }
		public string HOPK { get; set; }
		public string HeadOfficeItemCode { get; set; }
		public string Description { get; set; }
		public string DescriptionAlt { get; set; }
		public string ExtendedDescription { get; set; }
		public string ExtendedDescriptionAlt { get; set; }
		/// <summary>
		/// Whole minor units: a CentsToDecimalPriceConverter with scale 2 turns 350 into 3.50.
		/// </summary>
		public int PriceInCents { get; set; }

		public ICollection<Translation> DescriptionTranslations { get; set; }
		public ICollection<Translation> ExtendedDescriptionTranslations { get; set; }

		public Translatable GetDisplayDescription()
		{
			return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
		}

		public Translatable GetDisplayExtendedDescription()
		{
			return new Translatable(ExtendedDescription, ExtendedDescriptionAlt, ExtendedDescriptionTranslations);
		}
	}
}
