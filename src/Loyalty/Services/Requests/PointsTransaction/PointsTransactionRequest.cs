/*
 * Carries the inputs for a loyalty points transaction: the member, a decimal points amount,
 * balance type, source, reporting and metadata codes, and a reason.
 */
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services.Requests.PointsTransaction
{
    public class PointsTransactionRequest
    {
        public LoyaltyMember LoyaltyMember { get; set; }
        public decimal Points { get; set; }
        public BalanceType BalanceType { get; set; }
        public string PointSourceCode { get; set; }
        public string PointReportingTypeCode { get; set; }
        public string PointMetaDataCode { get; set; }
        public string Reason { get; set; }
    }
}
