using System.Collections.Generic;
using Calrevel.Connect.Orders.Extensions.OrderDetailsSerializer;

namespace Calrevel.Connect.Orders.Extensions
{
    public static class OrderExtensions
    {
        /// <summary>
        /// The order-details XML with package tickets as single lines; Serializer.ToOrderDetailsXml
        /// with expandPackageTicketDetails set gives the expanded form.
        /// </summary>
        public static string SerializeOrderDetails(this WebClient.Order order, Dictionary<string, string> additionalOrderDetails, bool usePrimaryLanguage = true)
        {
            return Serializer.ToOrderDetailsXml(order, additionalOrderDetails, false, usePrimaryLanguage);
        }
    }
}
