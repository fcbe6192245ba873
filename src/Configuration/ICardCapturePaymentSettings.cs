/*
 * Holds one flag for whether card capture payments are allowed.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ICardCapturePaymentSettings
    {
        bool AllowCalrevelCardCapture { get; }
    }
}
