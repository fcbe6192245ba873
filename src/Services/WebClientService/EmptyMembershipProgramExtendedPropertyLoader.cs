/*
 * Implements the membership program property loader with a method that leaves the membership
 * program untouched.
 */
using Calrevel.Connect.Services;

namespace Calrevel.Connect.Services.WebClientService
{
    public class EmptyMembershipProgramExtendedPropertyLoader : IMembershipProgramExtendedPropertyLoader
    {
        public void LoadExtendedProperties(Calrevel.Connect.Loyalty.MembershipProgram membershipProgram)
        {
        }
    }
}
