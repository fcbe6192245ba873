/*
 * Builds the workstation name sent with payments, optionally suffixed with the cinema id depending
 * on ICinemaPaymentSettings.
 */
using Calrevel.Connect.Configuration.Cinema;

namespace Calrevel.Connect.Utilities
{
    internal class CinemaPaymentUtilities
    {
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly ICinemaPaymentSettings _cinemaPaymentSettings;
        public CinemaPaymentUtilities(IClientApplicationIdentifiers clientApplicationIdentifiers, ICinemaPaymentSettings cinemaPaymentSettings)
        {
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _cinemaPaymentSettings = cinemaPaymentSettings;
        }

        /// <summary>
        /// With AppendCinemaIdForPayments on, "WS01" and cinema "0001" give "WS01 0001"; a null
        /// cinema id still adds the space, giving "WS01 ". When it is off, the name is returned
        /// unchanged.
        /// </summary>
        internal string GetWorkstationNameForPayments(string cinemaId)
        {
            var workstationName = _clientApplicationIdentifiers.WorkstationName;
            if (_cinemaPaymentSettings.AppendCinemaIdForPayments)
            {
                workstationName = workstationName + " " + cinemaId;
            }
            return workstationName;
        }
    }
}
