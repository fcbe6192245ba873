using System.Runtime.Serialization;

namespace Calrevel.Connect.Services.WebClientService
{
    /// <summary>
    /// One seat of a SetSelectedSeatsRequest, by area category, area number and row and column
    /// index.
    /// </summary>
    [DataContract]
    public class SelectedSeat
    {
        [DataMember]
        public string AreaCategoryCode { get; set; }

        [DataMember]
        public int AreaNumber { get; set; }

        [DataMember]
        public int RowIndex { get; set; }

        [DataMember]
        public int ColumnIndex { get; set; }
    }
}
