/*
 * Records a loyalty member's email change request: the member, the request time, the new address,
 * a verification code and whether it has been verified, all settable only within this assembly.
 */
using System;

namespace Calrevel.Connect
{
    public class LoyaltyEmailChange
    {
        public string MemberId { get; internal set; }
        public DateTime TimeOfRequest { get; internal set; }
        public string NewEmail { get; internal set; }
        public string VerificationCode { get; internal set; }
        public bool IsVerified { get; internal set; }
    }
}
