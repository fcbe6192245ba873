/*
 * Fixed validation settings: payment-based ticket validation and its type restriction are off, and
 * tickets may span several areas.
 */
namespace Calrevel.Connect.Configuration.Ticketing
{
	public class TicketValidationClientSettings : ITicketValidationClientSettings
	{
		public bool EnabledPaymentBasedTicketValidation
		{
			get { return false; }
		}

		public bool AllowTicketsForMultipleAreas
		{
			get { return true; }
		}

		public bool RestrictPaymentBasedTicketTypesSelected
		{
			get { return false; }
		}
	}
}
