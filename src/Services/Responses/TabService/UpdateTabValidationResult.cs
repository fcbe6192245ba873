/*
 * Holds why ValidateUpdateTab rejected an update; that method sets a single flag and returns at
 * the first failing check, in its own order.
 */
namespace Calrevel.Connect.Services.Responses.TabService
{
    public class UpdateTabValidationResult
    {
        public bool EmptyCinemaId { get; set; }
        public bool CinemaNotFound { get; set; }
        public bool EmptyTabCode { get; set; }

        public bool ExpiredLoyaltyMember { get; set; }
        public bool SecureLoyaltyLoginRequired { get; set; }
        public bool InvalidCardAccessToken { get; set; }
    }
}
