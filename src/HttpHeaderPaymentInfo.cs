/*
 * Carries the Accept and User-Agent HTTP header values as plain strings.
 */
namespace Calrevel.Connect
{
	public class HttpHeaderPaymentInfo
	{
		public string Accept { get; set; }
		public string UserAgent { get; set; }
	}
}
