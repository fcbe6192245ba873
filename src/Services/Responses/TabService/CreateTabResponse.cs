/*
 * Carries the tab code and a flag saying an active tab already uses the identifier.
 */
namespace Calrevel.Connect.Services.Responses.TabService
{
    public class CreateTabResponse
    {
        public bool ActiveTabUsingIdentifierAlreadyExists;
        public string TabCode;
    }
}
