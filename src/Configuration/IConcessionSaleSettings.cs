/*
 * Holds one flag for whether concession sales are allowed.
 */
namespace Calrevel.Connect.Configuration
{
    public interface IConcessionSaleSettings
    {
        bool AllowConcessionSales { get; }
    }
}
