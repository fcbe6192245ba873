/*
 * Groups concession items under a numbered, named tab.
 */
using System.Collections.Generic;

namespace Calrevel.Connect
{
	public class ConcessionTab
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public ICollection<ConcessionItem> ConcessionItems { get; set; }
	}
}
