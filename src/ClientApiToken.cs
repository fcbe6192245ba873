/*
 * Pairs an API token string with the ID of its client.
 */
namespace Calrevel.Connect
{
	public class ClientApiToken
	{
		public string Token { get; set; }
		public string ClientId { get; set; }
	}
}
