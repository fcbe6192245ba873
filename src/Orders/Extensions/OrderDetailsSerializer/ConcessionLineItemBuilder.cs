/*
 * Collapses a group of concessions that share one key into a single component order line. The
 * group key becomes the item id and the quantities of all members are summed, while the price and
 * description come from the first concession in the group.
 */
using System.Globalization;
using System.Linq;
using Calrevel.Payments.OrderList;

namespace Calrevel.Connect.Orders.Extensions.OrderDetailsSerializer
{
  using Calrevel.Connect.WebClient;

  public static class ConcessionLineItemBuilder
  {
    public static OrderLine CreateNew(IGrouping<string, Concession> concessionGroup, bool usePrimaryLanguage)
    {
      var line = new OrderLine()
      {
        LineType = OrderList.LineType.COMPONENT_BTC
      };

      line.set_Properties("Item_strItemId", concessionGroup.Key);

      var concession = concessionGroup.FirstOrDefault();
      line.set_Properties("TransI_decNoOfItems", concessionGroup.Sum(c => c.OrderI_intQty).ToString());
      // The price is in cents, so it is divided by 100 and written with the invariant culture: 250
      // becomes "2.5" with a dot in every locale.
      line.set_Properties("TransI_curValueEach", (concession.OrderI_intPriceInCents / 100d).ToString(CultureInfo.InvariantCulture));
      // The flag chooses between the primary description and the alternate-language one.
      line.set_Properties("Item_strItemDescription", usePrimaryLanguage ? concession.Item_strItemDescription : concession.Item_strItemDescriptionAlt);
      return line;
    }
  }
}
