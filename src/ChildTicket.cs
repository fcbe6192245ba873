/*
 * Describes a child ticket under a parent ticket type and builds a Translatable from its
 * description fields.
 */
using System.Collections.Generic;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class ChildTicket
	{
		public string ParentTicketTypeCode { get; set; }
		public int Quantity { get; set; }

		/// <summary>
		/// Only code in this assembly can set the descriptions, while the translations have a
		/// public setter.
		/// </summary>
		public string Description { get; internal set; }
		public string DescriptionAlt { get; internal set; }
		public string HOPK { get; set; }
		public string TicketTypeCode { get; set; }

		public Translatable GetDescription()
		{
			return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
		}

		public ICollection<Translation> DescriptionTranslations { get; set; }
	}
}
