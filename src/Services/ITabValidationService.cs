/*
 * Declares validation of tab create and update requests. Each returns a generic ValidationResult
 * that wraps a result type specific to that operation.
 */
using Calrevel.Connect.Services.Requests.Tabs;
using Calrevel.Connect.Services.Responses.TabService;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    public interface ITabValidationService
    {
        ValidationResult<CreateTabValidationResult> ValidateCreateTab(CreateTabRequest request);
        ValidationResult<UpdateTabValidationResult> ValidateUpdateTab(UpdateTabRequest request);
    }
}
