/*
 * Membership programme within a club, with the concession items used for activation and renewal
 * and a renewal period given as a count and a unit string. The two IsPaid properties report
 * whether the matching item is present and has a positive price. RenewalPeriodComparer orders
 * programmes by the period and unit fields.
 */
using System.Diagnostics;
using Calrevel.Web.Domain;

namespace Calrevel.Connect.Loyalty
{
	[DebuggerDisplay("{Name} (A-{ActivateItemId} R-{RenewItemId})")]
	public class MembershipProgram : IIdentifiable
	{
		public string ID { get; set; }

		public string Name { get; set; }

		public string ClubId { get; set; }
		public Club Club { get; set; }

		public string RenewItemId { get; set; }
		public string ActivateItemId { get; set; }
        public string LevelId { get; set; }

		/// <summary>
		/// A null period is sorted by RenewalPeriodComparer before any programme that has one.
		/// </summary>
		public int? RenewalPeriod { get; set; }
		public string RenewalPeriodUnit { get; set; }

		public ConcessionItem ActivateConcessionItem { get; set; }
		public ConcessionItem RenewConcessionItem { get; set; }

        public bool IsPaidActivation 
        {
            get
            {
                // A missing item counts as free; otherwise a price of 0 gives false and 150 gives
                // true.
                if (ActivateConcessionItem == null) return false;
                return ActivateConcessionItem.PriceInCents > 0;
            }
        }
		public bool IsPaidRenewal 
        {
            get
            {
                if (RenewConcessionItem == null) return false;
                return RenewConcessionItem.PriceInCents > 0;
            }
        }
	}
}
