/*
 * Bundles what a gift store confirmation email needs: the order and inventory data sets, one
 * delivery detail row, the recipient and sender addresses, the sender display name, the subject, a
 * primary-language flag and the order history id.
 */
namespace Calrevel.Connect.Services
{
    using System.Data;

    public class GiftStoreConfirmationEmailDetails
    {
        public DataSet OrderDetailsDataSet { get; set; }

        public DataSet OrderInventoryDetailsDataSet { get; set; }

        public DataRow OrderDeliveryDetailDataRow { get; set; }

        public string CustomerEmailAddress { get; set; }

        public string CinemaEmailFromAddress { get; set; }

        public string CinemaEmailDisplayName { get; set; }

        public string Subject { get; set; }

        public bool IsPrimaryLang { get; set; }

        public int OrderHistoryId { get; set; }
    }
}
