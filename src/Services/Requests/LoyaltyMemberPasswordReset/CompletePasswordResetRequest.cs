/*
 * Finishes a password reset with the Guid reset code, the membership id and the new password.
 */
using System;

namespace Calrevel.Connect.Services.Requests.LoyaltyMemberPasswordReset
{
    public class CompletePasswordResetRequest
    {
        public Guid ResetCode { get; set; }
        public string MembershipId { get; set; }
        public string NewPassword { get; set; }
    }
}
