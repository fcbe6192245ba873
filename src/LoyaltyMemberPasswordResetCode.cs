namespace Calrevel.Connect{
    using System;

    /// <summary>
    /// Links a reset code to a loyalty member.
    /// </summary>
    public class LoyaltyMemberPasswordResetCode
    {
        /// <summary>
        /// Id is required. Gets or sets a value indicating the loyalty id of the member the code was created for.
        /// </summary>
        public string MembershipId { get; set; }

        /// <summary>
        /// Id is required. Gets or sets the Guid that identifies this code.
        /// </summary>
        public Guid ResetCode { get; set; }

        /// <summary>
        /// Not required. Gets or sets the date created for this code.
        /// </summary>
        public DateTime DateCreated { get; set; }
    }
}
