namespace Calrevel.Connect.Refunds
{
    /// <summary>
    /// Output class for recording refund transaction
    /// </summary>
    public class RecordRefundResponse
    {
        /// <summary>
        /// Id of the refund history record that was written.
        /// </summary>
        public int RefundHistoryId { get; set; }

    }
}
