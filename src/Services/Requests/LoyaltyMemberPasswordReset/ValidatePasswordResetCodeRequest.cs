/*
 * Carries only the Guid reset code that is to be checked.
 */
using System;

namespace Calrevel.Connect.Services.Requests.LoyaltyMemberPasswordReset
{
    public class ValidatePasswordResetCodeRequest
    {
        public Guid ResetCode { get; set; }
    }
}
