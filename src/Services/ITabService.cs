/*
 * Declares creating and updating a tab, each with its own request and response type.
 */
using Calrevel.Connect.Services.Requests.Tabs;
using Calrevel.Connect.Services.Responses.TabService;

namespace Calrevel.Connect.Services
{
    public interface ITabService
    {
        CreateTabResponse CreateTab(CreateTabRequest request);
        UpdateTabResponse UpdateTab(UpdateTabRequest request);
    }
}
