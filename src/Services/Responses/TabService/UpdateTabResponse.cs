/*
 * Success-only update result; Succeeded is always true and Success is a shared instance.
 */
namespace Calrevel.Connect.Services.Responses.TabService
{
    public class UpdateTabResponse
    {
        public static UpdateTabResponse Success = new UpdateTabResponse();
        public bool Succeeded { get { return true; } }
    }
}
