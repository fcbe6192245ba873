/*
 * Fixed print-at-home settings: a set template name, one print per booking, and the button hidden.
 */
namespace Calrevel.Connect.Configuration
{
	public class PrintAtHomeSettings : IPrintAtHomeSettings
	{
		public string PrintTemplateName
		{
			get { return "www_P@H"; }
		}
		public PrintFormat BookingPrintFormat
		{
			get { return PrintFormat.PerBooking; }
		}

		public bool ShowPrintAtHomeButton
		{
			get { return false; }
		}
	}
}
