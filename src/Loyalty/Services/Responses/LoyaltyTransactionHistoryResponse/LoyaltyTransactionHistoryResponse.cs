/*
 * Returns a loyalty result code, a technical and a user-facing description, and the member's
 * transactions. MemberTransactions is a public field, not a property.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty.Services.Responses.LoyaltyTransactionHistoryResponse
{
    public class LoyaltyTransactionHistoryResponse
    {
        public int LoyaltyResponseCode { get; set; }
        public string ResultDescription { get; set; }
        public string UserFriendlyResultDescription { get; set; }

        public IEnumerable<Calrevel.Loyalty.Interpreter.DataTypes.MemberTransaction> MemberTransactions;
    }
}
