/*
 * Holds why ValidateCreateTab rejected a request; that method sets a single flag for the first
 * failing check.
 */
namespace Calrevel.Connect.Services.Responses.TabService
{
    public class CreateTabValidationResult
    {
        public bool CinemaNotFound { get; set; }
        public bool EmptyIdentifierAndName { get; set; }
        public bool ExpiredLoyaltyMember { get; set; }
        public bool SecureLoyaltyLoginRequired { get; set; }
        public bool InvalidCardAccessToken { get; set; }
    }
}
