namespace Calrevel.Connect.Services.WebClientService
{
    using System.Runtime.Serialization;
    using Calrevel.Connect.DataContracts;

    /// <summary>
    /// Both properties have DataMember, so under DataContract serialization they are
    /// serialized.
    /// </summary>
    [DataContract]
    public class CancelBookingResponse
    {
        [DataMember]
        public ResultCode Result { get; set; }

        [DataMember]
        public int ExtendedResultCode { get; set; }
    }
}
