/*
 * Identifies a client by ID with its class, workstation code, sales channel and whether it is
 * active.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
	public class Client : IIdentifiable
	{
		public string ID { get; set; }
		public string ClientClass { get; set; }
		public string WorkstationCode { get; set; }
		public string SalesChannel { get; set; }
		public bool IsActive { get; set; }
	}
}
