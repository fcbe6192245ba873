/*
 * Describes one child item of a package under the concession item named by ParentItemId, with its
 * quantity, price in cents, head office codes and its own list of ConcessionItemAlternate entries,
 * and builds display texts from its description fields.
 */
using System.Collections.Generic;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class ConcessionPackageChildItem
	{
		public string ParentItemId { get; set; }
		public int Sequence { get; set; }
		public int Quantity { get; set; }
		public string Id { get; set; }
		public string PackageKey { get; set; }
		public int PriceInCents { get; set; }
		public string HOPK { get; set; }
		public string HeadOfficeItemCode { get; set; }
		public string Description { get; set; }
		public string DescriptionAlt { get; set; }
		public string ExtendedDescription { get; set; }
		public string ExtendedDescriptionAlt { get; set; }
		/// <summary>
		/// There is no initializer, so this is null until a caller assigns a collection.
		/// </summary>
		public ICollection<ConcessionItemAlternate> AlternateItems { get; set; }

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
