/*
 * Holds an area category's identifier and description texts, and combines the primary, alternate
 * and translated descriptions into one Translatable for display.
 */
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class AreaCategory : IIdentifiable
	{
		public string ID { get; set; }
		public string Description { get; set; }
		public string DescriptionAlt { get; set; }
		public ICollection<Translation> DescriptionTranslations { get; set; }
		public Translatable GetDescription()
		{
			return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
		}
	}
}
