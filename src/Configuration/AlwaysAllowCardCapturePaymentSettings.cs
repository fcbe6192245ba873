/*
 * Fixed settings that always allow card capture payment, ignoring configuration.
 */
namespace Calrevel.Connect.Configuration
{
	public class AlwaysAllowCardCapturePaymentSettings : ICardCapturePaymentSettings
	{
		public bool AllowCalrevelCardCapture
		{
			get { return true; }
		}
	}
}
