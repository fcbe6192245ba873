using System;

namespace Calrevel.Connect.Services.Requests.Tabs
{
    /// <summary>
    /// Request model for new tab creation.
    /// </summary>
    public class CreateTabRequest
    {
        /// <summary>
        /// Create a new instance of <see cref="CreateTabRequest"/>.
        /// </summary>
        /// <param name="cinemaId">Cinema identifier</param>
        public CreateTabRequest(string cinemaId)
        {
            // Checking here means a tab request always carries a cinema id.
            if (string.IsNullOrEmpty(cinemaId))
            {
                throw new ArgumentException(
                    "A Cinema Id is requred to create a tab",
                    "cinemaId");
            }
            CinemaId = cinemaId;
        }

        /// <summary>
        /// Gets the cinema identifier.
        /// </summary>
        public string CinemaId { get; private set; }

        /// <summary>
        /// Gets or sets a host-defined identifier
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the name for the tab
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the card access token.
        /// </summary>
        public string CardAccessToken { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether the request has a card access token specified
        /// </summary>
        public bool HasCardAccessToken {
            // An empty token counts as no token.
            get { return !string.IsNullOrEmpty(CardAccessToken); }
        }
    }
}
