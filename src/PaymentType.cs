/*
 * Describes a payment tender as an identifiable record, with its names, tender category and active
 * and processing flags.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
	public class PaymentType : IIdentifiable
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public bool IsCalrevelProcessed { get; set; }
		public TenderCategory TenderCategory { get; set; }
		public bool IsActive { get; set; }
	}
}
