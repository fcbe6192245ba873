/*
 * Each result code has an explicit number and the numbers skip values, so adding members never
 * shifts existing codes.
 */
namespace Calrevel.Connect.DataContracts
{
    /// <summary>
    /// Result code
    /// </summary>
    public enum ResultCode
    {
        Ok = 0,
        UnexpectedError = 1,
        MemberNotFound = 17,
        MemberPasswordIncorrect = 18,
        LoyaltyTimeout = 19,
        AddressNotFound = 41,
    }
}
