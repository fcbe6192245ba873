/*
 * Describes a delivery method by code, names, pickup and electronic flags, and minimum charge;
 * only code in the same assembly can create or fill one.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class DeliveryMethod
	{  
		internal DeliveryMethod()
		{
			
		}

        public string Code { get; internal set; }
		public string Name { get; internal set; }
		public string NameAlt { get; internal set; }

		public Translatable GetDisplayName()
		{
			return new Translatable(Name, NameAlt);
		}

		public bool IsPickup { get; internal set; }
		public bool IsElectronic { get; internal set; }

		/// <summary>
		/// Held in whole cents, like item prices.
		/// </summary>
		public int MinimumChargeCents { get; internal set; }
	}
}
