/*
 * Loads cinemas from tblCinema through DCEngine's list API and maps each row into a Cinema object.
 * GetAll and GetById both pass SQL to GetCinemas, a lazy iterator that opens the list, yields one
 * Cinema per row through GetCinema and disposes the list when enumeration ends. Because GetCinemas
 * is an iterator, no query runs until its result is enumerated.
 */
namespace Calrevel.Connect.Repositories.DCEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Calrevel.Data;
    using Calrevel.Web.Repository;

    public class CinemaRepository : IReadOnlyRepository<Cinema>
    {
        private readonly DCEngine _dcEngine;

        public CinemaRepository(DCEngine dcEngine)
        {
            this._dcEngine = dcEngine;
        }

        public IQueryable<Cinema> GetAll()
        {
            // AsQueryable wraps the lazy sequence, so the SELECT and any load exception happen on
            // each enumeration, not when GetAll returns.
            return this.GetCinemas("SELECT * FROM tblCinema").AsQueryable();
        }

        public Cinema GetById(string id)
        {
			// The id passes through DCEngine.SQLServerStr before it is embedded in the statement
			// text.
			var sql = $@"
                            SELECT *
                            FROM   tblCinema
                            WHERE  Cinema_strID = {DCEngine.SQLServerStr(id)}";

			var cinemas = this.GetCinemas(sql);

			// Returns null when no row matches; SingleOrDefault throws if more than one cinema
			// shares the ID.
			return cinemas.SingleOrDefault();
        }

        private IEnumerable<Cinema> GetCinemas(string sql)
        {
            DCList dcList = null;
            // GetList reports failure by returning false, so this check turns that result into an
            // exception that points to the engine logs.
            if (!this._dcEngine.GetList(sql, ref dcList))
            {
                throw new Exception("Could not load Cinemas. Consult DCEngine error logs for details");
            }

            // The using block also runs when a caller stops enumerating early and disposes the
            // enumerator, so the list is released in both cases.
            using (dcList)
            {
                while (dcList.MoveNext())
                {
                    yield return this.GetCinema(dcList);
                }
            }
        }

        private Cinema GetCinema(DCList dcList)
        {
            var ci = new Cinema();

            // General
            ci.ID = (string)dcList.FieldValue("Cinema_strID");
            ci.CinemaNationalId = (string)dcList.FieldValueNoNull("Cinema_strNationalId");
            ci.Name = (string)dcList.FieldValueNoNull("Cinema_strName");
            ci.NameAlt = (string)dcList.FieldValueNoNull("Cinema_strName_2");

            // SalesServer Web Service
            ci.SalesServerWebServiceUrl = (string)dcList.FieldValueNoNull("Cinema_strVSSWebServiceURL");
            // A missing timeout becomes 0.
            ci.SalesServerWebServiceTimeoutInMillis = (int)dcList.FieldValueNoNull("Cinema_intVSSWebServiceTimeout", 0);

            ci.ServerName = (string)dcList.FieldValueNoNull("Cinema_strServerName");

            // Location
            ci.Address1 = (string)dcList.FieldValueNoNull("Cinema_strAddress1");
            ci.Address2 = (string)dcList.FieldValueNoNull("Cinema_strAddress2");
            ci.City = (string)dcList.FieldValueNoNull("Cinema_strCity");
            // The value is unboxed as a nullable double and then converted, so a null result stays
            // null and, for example, 51.5 becomes 51.5m.
            ci.Latitude = (decimal?)((double?)dcList.FieldValueNoNull("Cinema_decLatitude"));
            ci.Longitude = (decimal?)((double?)dcList.FieldValueNoNull("Cinema_decLongitude"));
            ci.ParkingInfo = (string)dcList.FieldValueNoNull("Cinema_strParkingInfo");

            // Operation Properties
            ci.IsGiftStore = ((string)dcList.FieldValueNoNull("Cinema_strIsGiftStore", "N")).ToUpper() == "Y";
            // Flags like this one default to "N" when the column is empty and are compared after
            // ToUpper, so "y" and "Y" both give true and any other value gives false.
            ci.AllowPrintAtHomeBookings = ((string)dcList.FieldValueNoNull("Cinema_strPrint@Home", "N")).ToUpper() == "Y";
            ci.AllowOnlineVoucherValidation = ((string)dcList.FieldValueNoNull("Cinema_strAllowOnlineVoucherValidation", "N")).ToUpper() == "Y";
            ci.LoyaltyCode = (string)dcList.FieldValueNoNull("Cinema_strLoyaltyCode");
            ci.EnforceAllBookingsUnpaid = ((string)dcList.FieldValueNoNull("Cinema_strAllBookingsUnpaid", "N")).ToUpper() == "Y";
            ci.AllowUnpaidBookingsSetting = ((string)dcList.FieldValueNoNull("Cinema_strAllowUnpaidBk", "N")).ToUpper() == "Y";
            ci.DisplaySofaSeats = ((string)dcList.FieldValueNoNull("Cinema_strIsSofaEnabled", "N")).ToUpper() == "Y";
            ci.TimeZoneId = (string)dcList.FieldValueNoNull("Cinema_strTimeZone");
            ci.PhoneNumber = (string)dcList.FieldValueNoNull("Cinema_strPhone1");
            ci.EmailAddress = (string)dcList.FieldValueNoNull("Cinema_strEmail");
            ci.PublicTransport = (string)dcList.FieldValueNoNull("Cinema_strTransportInfo");
            ci.Description = (string)dcList.FieldValueNoNull("Cinema_strDescription");
            ci.DescriptionAlt = (string)dcList.FieldValueNoNull("Cinema_strDescriptionAlt");
            ci.HOPK = (string)dcList.FieldValueNoNull("HOPK");
            ci.CurrencyCode = (string)dcList.FieldValueNoNull("Cinema_strCurrencyCode");

            ci.PrintAtHomeEmailFromAddress = (string)dcList.FieldValueNoNull("Cinema_strP@H_EmailFromAddress");
            ci.PrintAtHomeEmailDisplayName = (string)dcList.FieldValueNoNull("Cinema_strP@H_EmailDisplayName");

            return ci;
        }
    }
}
