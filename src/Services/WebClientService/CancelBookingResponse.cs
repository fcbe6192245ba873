namespace Calrevel.Connect.Services.WebClientService
{
    using System.Runtime.Serialization;
    using Calrevel.Connect.DataContracts;

    /// <summary>
    /// Neither property has DataMember, so under DataContract serialization they are not
    /// serialized.
    /// </summary>
    [DataContract]
    public class CancelBookingResponse
    {
        public ResultCode Result { get; set; }

        public int ExtendedResultCode { get; set; }
    }
}
