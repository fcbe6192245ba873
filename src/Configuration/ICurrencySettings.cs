/*
 * Exposes a single integer currency scale setting for the application.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ICurrencySettings
    {
        int CurrencyScale { get; }
    }
}
