/*
 * Decides whether a booking is fully refunded. It fetches the booking XML through the VSS proxy
 * for the request's app, cinema and client, deserialises it into BookingDataXml, and returns true
 * only when every detail and inventory entry has Status "C" and every voucher has VoucherStatus
 * "C".
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Calrevel.Connect.WebClient;
using visVSSProxy;
using visVSSProxy.DataTypes;

namespace Calrevel.Connect.Services
{
    public class CinemaBookingService : ICinemaBookingService
    {
        public bool AllItemsRefunded(CinemaBookingRequest request)
        {
            // Retrieve booking from Calrevel
            var proxy = Utility.GetVssProxy(request.AppId, request.CinemaId, request.ClientId);
            var bookingDataXmlResponse = proxy.GetBookingDataXml(request.BookingNumber, false, request.CheckVoucherStatus);

            // Deserialize returned xml data into relevant objects
            XmlSerializer ser = new XmlSerializer(typeof(BookingDataXml));
            // An empty detail, inventory or voucher list passes its check because zero matches
            // equal a count of zero.
            var bookingData = (BookingDataXml)ser.Deserialize(new StringReader(bookingDataXmlResponse.BookingXml));
            
            // Check all items are marked as refunded.                            
            return bookingData.Detail.Count(d => d.Status == "C") == bookingData.Detail.Count
                && bookingData.Inventory.Count(d => d.Status == "C") == bookingData.Inventory.Count
                && bookingData.Vouchers.Count(d => d.VoucherStatus == "C") == bookingData.Vouchers.Count;
        }
    }
}
