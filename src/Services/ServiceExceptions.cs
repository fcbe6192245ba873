/*
 * Exception types with fixed messages for failures of the sales server, the main database and the
 * cinema connection; each takes no arguments and is visible only within its assembly.
 */
using System;

namespace Calrevel.Connect.Services
{
    internal class VssUnexpectedException : Exception
    {
        public VssUnexpectedException()
            : base("Sales Srvr returned error code 5. Examine the Sales Srvr logs for further details.")
        {
        }
    }

    internal class DBCommsException : Exception
    {
        public DBCommsException()
            : base("There was a problem connecting, updating or querying the main information database (VISTAIT).")
        {
        }
    }

    internal class CinemaCommsException : Exception
    {
        public CinemaCommsException()
            : base("Could not connect to the cinema. If this has been working previously check network is Ok. If setting up the site, make sure SalesSrvr setup correctly at the cinema.")
        {
        }
    }

    /// <summary>
    /// Its message refers to sales server error code 4, the invalid-parameter case.
    /// </summary>
    internal class VssInvalidParameterDataException : Exception
    {
        public VssInvalidParameterDataException()
            : base("Sales Server returned error code 4, indicating the supplied parameter data was invalid. Examine the Sales Server log for further detail.")
        {
        }
    }
}
