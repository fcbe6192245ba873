/*
 * Describes one delivery for an order: its code, its delivery method, gift wrapping and message,
 * and its billing and delivery addresses. Order matches a delivery to a gift store concession by
 * comparing this Code with the concession's DeliveryCode.
 */
using System;

namespace Calrevel.Connect
{
    public class OrderDelivery
    {
        public OrderDelivery()
        {
            // Both addresses start as empty objects, so address checks work before any details are
            // copied in.
            BillingAddress = new OrderDeliveryAddress();
            DeliveryAddress = new OrderDeliveryAddress();
        }

        public string Code { get; internal set; }

        public string DeliveryMethodCode { get; internal set; }

        public bool IsGiftWrapped { get; set; }

        public string GiftMessage { get; set; }

        public OrderDeliveryAddress BillingAddress { get; internal set; }

        public OrderDeliveryAddress DeliveryAddress { get; internal set; }

        public bool HasAnyDeliveryAddressDetails
        {
            get
            {
                return DeliveryAddress != null && DeliveryAddress.HasAnyPhysicalAddressLinesPopulated;
            }
        }

        /// <summary>
        /// Assigns a fresh GUID in the "N" format: 32 hex digits with no hyphens.
        /// </summary>
        public void SetUniqueDeliveryCode()
        {
            Code = Guid.NewGuid().ToString("N");
        }
    }
}
