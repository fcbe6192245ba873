/*
 * Fixed settings that always allow concession sales, without reading any configuration.
 */
namespace Calrevel.Connect.Configuration
{
	public class AlwaysAllowConcessionSalesSettings : IConcessionSaleSettings
	{
		public bool AllowConcessionSales
		{
			get { return true; }
		}
	}
}
