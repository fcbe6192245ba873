namespace Calrevel.Connect.DataContracts.Ticketing{
    /// <summary>
    /// Request to obtain details pertaining to the seating layout for display and selection
    /// on the client site. This includes location of seats, references to zoning, image
    /// references that represent the layout and information regarding the presence of
    /// Sofa seats and Reserved For seats.
    /// </summary>
    public class GetSessionSeatDataRequest : Request
    {
        /// <summary>
        /// Gets or sets the id of the cinema the session is for.
        /// </summary>
        public string CinemaId { get; set; }

        /// <summary>
        /// Gets or sets the id of the session to retrieve seat data for.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the seats will be returned in a reading order.
        /// </summary>
        public bool ReturnOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the seats will have their seat numbers returned.
        /// </summary>
        public bool IncludeSeatNumbers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the seats will have their gray-ness or 
        /// associated Sofa information returned.
        /// IncludeSeatNomunber must be true in order to get accurate seat numbers.
        /// </summary>
        public bool IncludeGreyAndSofaSeats { get; set; }
    }
}
