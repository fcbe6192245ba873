/*
 * Loads the loyalty member tied to a browser user session from order-extension data, keeps that
 * session's loyalty expiry, and builds club and advance-booking lists from the member. Session
 * reads go through GetLoyaltyMemberFromUserSessionId: it fetches the single spGetOrderExData row,
 * parses the member XML in OrderEx_strMsg with MsgReader, and returns null while an activation is
 * pending. Its context overload also stores the member on the context. GetMemberAdvanceBookings
 * reuses that stored member when one is present. A member awaiting activation is read instead from
 * OrderEx_strMbrToBeActivated with XmlSerializer. UpdateLoyaltySessionExpiry writes the new expiry
 * and then reads it back through GetLoyaltySessionExpiry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Services;
using Calrevel.Data;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class LoyaltyMemberSessionRepository : ILoyaltyMemberSessionRepository, ILoyaltyMemberClubService
    {
        private readonly Calrevel.Data.DCEngine _data;

        public LoyaltyMemberSessionRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// An unauthenticated context returns null with no database call and leaves the context's
        /// member unchanged. An authenticated context must have a session ID. Its LoyaltyMember is
        /// overwritten with the result, which may be null, and its membership ID is passed on so a
        /// mismatched member throws.
        /// </summary>
        public LoyaltyMember GetLoyaltyMemberFromUserSessionId(ILoyaltyMemberContext loyaltyMemberContext)
        {
            if (loyaltyMemberContext == null)
            {
                throw new ArgumentNullException("loyaltyMemberContext");
            }
            if (!loyaltyMemberContext.IsAuthenticated)
            {
                return null;
            }

            var userSessionId = loyaltyMemberContext.UserSessionId;
            if (string.IsNullOrEmpty(userSessionId))
            {
                throw new ArgumentException("userSessionId cannot be null or empty");
            }

            loyaltyMemberContext.LoyaltyMember = GetLoyaltyMemberFromUserSessionId(userSessionId, loyaltyMemberContext.LoyaltyMembershipId);
            
            return loyaltyMemberContext.LoyaltyMember;
        }

        /// <summary>
        /// Expects exactly one spGetOrderExData row: more than one throws, and none returns null.
        /// Null is also returned when OrderEx_strMbrToBeActivated is set, even if OrderEx_strMsg
        /// holds member XML. A non-zero MsgReader return code throws. When loyaltyMembershipId is
        /// given and differs from the parsed MemberID, for example context "A" against XML "B", it
        /// throws as well.
        /// </summary>
        public LoyaltyMember GetLoyaltyMemberFromUserSessionId(string userSessionId, string loyaltyMembershipId = null)
        {
            if (string.IsNullOrEmpty(userSessionId))
            {
                throw new ArgumentException("userSessionId cannot be null or empty");
            }
            // The member XML is read from the OrderEx_strMsg column returned by "spGetOrderExData"

            DCList dataList = null;

            var procParams = new[]
            {
                new DCProcedureParam("UserId", userSessionId)
            };
            if (!_data.GetList("spGetOrderExData", ref procParams, ref dataList))
            {
                throw new Exception(
                    string.Format(
                        "Could not load loyalty data using spGetOrderExData using User Session Id '{0}'. Consult DCEngine error logs for details",
                        userSessionId));
            }
            string orderExMessageXml;
            bool hasActivationWaitingForConfirmation;
            // Both column values are copied into locals here because the list is disposed before
            // the XML is parsed.
            using (dataList)
            {
                if (dataList.RowCount > 1)
                {
                    throw new Exception(string.Format(
                        "Could not load loyalty data using spGetOrderExData using User Session Id '{0}'. More than 1 row returned.",
                        userSessionId));
                }
                if (dataList.RowCount == 0)
                {
                    // no loyalty data for the user
                    return null;
                }

                orderExMessageXml = (string)dataList.FieldValueNoNull("OrderEx_strMsg", null);
                hasActivationWaitingForConfirmation =
                    !string.IsNullOrEmpty((string) dataList.FieldValueNoNull("OrderEx_strMbrToBeActivated", null));
            }

            if (hasActivationWaitingForConfirmation)
            {
                return null;
            }

            int returnValue = 0;
            string msg = null;
            var loyaltyMember = MsgReader.LoadMemberData(orderExMessageXml, ref returnValue, ref msg);

            if (returnValue != 0)
            {
                throw new Exception(
                    string.Format(
                        "Could not parse loyalty member xml for User Session Id '{0}'", userSessionId));
            }

            // The membership check runs only when the caller supplies an ID, so the string-only
            // overload called without one accepts any member found for the session.
            if (!string.IsNullOrEmpty(loyaltyMembershipId))
            {
                if (loyaltyMember.MemberID != loyaltyMembershipId)
                {
                    throw new Exception(string.Format("Invalid loyalty member context. The loyalty member id ({0}) returned from spGetOrderExData does not match the loyalty member context member id ({1})",
                        loyaltyMember.MemberID, loyaltyMembershipId));
                }
            }

            return loyaltyMember;
        }

        /// <summary>
        /// The order and the context must carry the same user session ID. order.LoyaltyMember then
        /// receives the same member stored on the context, or null for an unauthenticated context.
        /// </summary>
        public void LoadLoyaltyMemberForOrder(Order order, ILoyaltyMemberContext loyaltyMemberContext)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            if (loyaltyMemberContext == null)
            {
                throw new ArgumentNullException("loyaltyMemberContext");
            }

            if (order.UserSessionId != loyaltyMemberContext.UserSessionId)
            {
                throw new ArgumentException("order user session id and loyalty member context user session id must match");
            }

            var loyaltyMember = GetLoyaltyMemberFromUserSessionId(loyaltyMemberContext);
            order.LoyaltyMember = loyaltyMember;
        }

        /// <summary>
        /// Sets the expiry to the database server's GETDATE() plus loyaltySessionTimeout seconds,
        /// so 1200 means twenty minutes from the database clock, and 0 means it expires now. The
        /// number is formatted with the invariant culture, so the SQL text has no culture-specific
        /// digits or separators. The value returned comes from GetLoyaltySessionExpiry, which can
        /// be null even after a successful update when the member is not confirmed.
        /// </summary>
        public DateTime? UpdateLoyaltySessionExpiry(string userSessionId, int loyaltySessionTimeout)
        {
            if (string.IsNullOrEmpty(userSessionId))
            {
                throw new ArgumentException("userSessionId cannot be null or empty");
            }
            if (loyaltySessionTimeout < 0)
            {
                throw new ArgumentException("loyaltySessionTimeout cannot be less than zero");
            }

            var updateSql = string.Format(
                @"UPDATE dbo.tblOrderExData SET OrderEx_dtmLoyaltySessionExpiryDate = DATEADD(ss, {0}, GETDATE()) WHERE Order_strUserId = {1}", 
                    loyaltySessionTimeout.ToString(CultureInfo.InvariantCulture),
                    Calrevel.Data.DCEngine.SQLServerStr(userSessionId));

            if (!_data.Exec(updateSql))
            {
                throw new Exception("Could not update Loyalty Session Expiry. Consult DCEngine error logs for details");
            }

            return GetLoyaltySessionExpiry(userSessionId);
        }

        /// <summary>
        /// Reads only a row whose OrderEx_strLoyaltyMbrConfirmed is 'Y'. The value is converted to
        /// text and parsed back with the current culture. Null comes back when no row matches, when
        /// the column is null (DBNull gives an empty string, which fails to parse), or when parsing
        /// fails.
        /// </summary>
        public DateTime? GetLoyaltySessionExpiry(string userSessionId)
        {
            if (string.IsNullOrEmpty(userSessionId))
            {
                throw new ArgumentException("userSessionId cannot be null or empty");
            }

            var query = string.Format(
                @"SELECT TOP 1 OrderEx_dtmLoyaltySessionExpiryDate FROM dbo.tblOrderExData WHERE Order_strUserId = {0} AND OrderEx_strLoyaltyMbrConfirmed = 'Y'",
                    Calrevel.Data.DCEngine.SQLServerStr(userSessionId));

            var result = _data.GetValue(query);
            DateTime parsedResult;
            if (result != null && DateTime.TryParse(result.ToString(), out parsedResult))
            {
                return parsedResult;
            }

            return null;
        }

        /// <summary>
        /// Always reloads the member through the context overload, which also replaces the
        /// context's LoyaltyMember. Each membership becomes a Club carrying only its ID and names.
        /// When there is no member or no membership list, the result is an empty list and
        /// currentClubId is null.
        /// </summary>
        public IEnumerable<Connect.Loyalty.Club> GetMemberClubs(ILoyaltyMemberContext loyaltyMemberContext, out string currentClubId)
        {
            if (loyaltyMemberContext == null)
            {
                throw new ArgumentException("loyaltyMemberContext cannot be null");
            }
            if (string.IsNullOrEmpty(loyaltyMemberContext.UserSessionId))
            {
                throw new ArgumentException("loyaltyMemberContext.UserSessionId cannot be null or empty");
            }

            var clubs = new List<Connect.Loyalty.Club>();

            var loyaltyMember = GetLoyaltyMemberFromUserSessionId(loyaltyMemberContext);

            if (loyaltyMember != null && loyaltyMember.Memberships != null)
            {
                foreach (var m in loyaltyMember.Memberships)
                {
                    var club = new Connect.Loyalty.Club
                    {
                        ID = m.ClubId,
                        Name = m.ClubName,
                        NameAlt = m.ClubNameAlt
                    };

                    clubs.Add(club);
                }

                currentClubId = loyaltyMember.ClubID;
            }
            else
            {
                currentClubId = null;
            }

            return clubs;
        }

        /// <summary>
        /// Unlike GetMemberClubs, this uses the member already on the context and loads one only
        /// when that is null. Filtering by cinema, operator, movie and format is left to
        /// LoyaltyMember.GetAdvanceBookingListForMember. With no member the result is an empty
        /// list.
        /// </summary>
        public IList<Calrevel.Loyalty.Interpreter.AdvanceBooking> GetMemberAdvanceBookings(ILoyaltyMemberContext loyaltyMemberContext, string cinemaLoyaltyCode, string cinemaOperatorCode, string movieId, string movieFormatCode)
        {
            if (loyaltyMemberContext == null)
            {
                throw new ArgumentException("loyaltyMemberContext cannot be null");
            }
            if (string.IsNullOrEmpty(loyaltyMemberContext.UserSessionId))
            {
                throw new ArgumentException("loyaltyMemberContext.UserSessionId cannot be null or empty");
            }

            IList<Calrevel.Loyalty.Interpreter.AdvanceBooking> advanceBookings = new List<Calrevel.Loyalty.Interpreter.AdvanceBooking>();

            // use the member already held by the context, otherwise load it
            var loyaltyMember = loyaltyMemberContext.LoyaltyMember 
                ?? GetLoyaltyMemberFromUserSessionId(loyaltyMemberContext);

            if (loyaltyMember != null)
            {
                advanceBookings = loyaltyMember.GetAdvanceBookingListForMember(cinemaLoyaltyCode, cinemaOperatorCode, movieId, movieFormatCode);
            }

            return advanceBookings;
        }

        /// <summary>
        /// Stores the member XML for the session and passes the same session ID as both user and
        /// browser session. It clears the pending-activation column to an empty string, so a later
        /// GetLoyaltyMemberFromUserSessionId reads this XML instead of returning null. A false
        /// result from the stored procedure throws.
        /// </summary>
        public void UpdateUserSessionMemberData(string userSessionId, string loyaltyMemberDataXml)
        {
            var procParams = new List<DCProcedureParam>
            {
                new DCProcedureParam("@UserId", userSessionId),
                new DCProcedureParam("@OrderEx_strMsg", loyaltyMemberDataXml),
                new DCProcedureParam("@BrowserSession", userSessionId),
                new DCProcedureParam("@ConfirmUserSelection", "N"),
                new DCProcedureParam("@OrderEx_strMbrToBeActivated", string.Empty),
                new DCProcedureParam("@OrderEx_strMemberValidatedByPassword", "N"),
            }.ToArray();

            int rowsAffected = 0;
            if (!_data.ExecSP("spSaveOrderExData", ref procParams, ref rowsAffected))
            {
                throw new Exception("Failed to updated LoyaltyMember in OrderExData");
            }
        }

        /// <summary>
        /// Removes the session's order-extension data through spDeleteOrderExData and throws when
        /// the procedure reports failure.
        /// </summary>
        public void DeleteUserSessionMemberData(string userSessionId)
        {
            var procParams = new List<DCProcedureParam>
            {
                new DCProcedureParam("@UserId", userSessionId),
            }.ToArray();

            int rowsAffected = 0;
            if (!_data.ExecSP("spDeleteOrderExData", ref procParams, ref rowsAffected))
            {
                throw new Exception("Failed to delete LoyaltyMember from OrderExData");
            }
        }

        /// <summary>
        /// Applies the same single-row rules as the session lookup, but reads the member awaiting
        /// activation. It returns null when that column is empty. The XML here is deserialised with
        /// XmlSerializer into LoyaltyMember rather than parsed by MsgReader. Any deserialisation
        /// error is rethrown as an exception that names the session.
        /// </summary>
        public LoyaltyMember GetLoyaltyMemberForMembershipPurchase(string userSessionId)
        {
            if (string.IsNullOrEmpty(userSessionId))
            {
                throw new ArgumentException("userSessionId cannot be null or empty");
            }
            DCList dataList = null;

            var procParams = new[]
            {
                new DCProcedureParam("UserId", userSessionId)
            };
            if (!_data.GetList("spGetOrderExData", ref procParams, ref dataList))
            {
                throw new Exception(
                    string.Format(
                        "Could not load loyalty data using spGetOrderExData using User Session Id '{0}'. Consult DCEngine error logs for details",
                        userSessionId));
            }
            string orderExMemberToBeActivated;
            using (dataList)
            {
                if (dataList.RowCount > 1)
                {
                    throw new Exception(string.Format(
                        "Could not load loyalty data using spGetOrderExData using User Session Id '{0}'. More than 1 row returned.",
                        userSessionId));
                }
                if (dataList.RowCount == 0)
                {
                    // no loyalty data for the user
                    return null;
                }

                orderExMemberToBeActivated = (string)dataList.FieldValueNoNull("OrderEx_strMbrToBeActivated", null);

                if (string.IsNullOrEmpty(orderExMemberToBeActivated))
                {
                    return null;
                }
            }

            XmlSerializer ser;
            StringReader reader;
            LoyaltyMember loyaltyMember;
            try
            {
                ser = new XmlSerializer(typeof(LoyaltyMember));
                using (reader = new StringReader(orderExMemberToBeActivated))
                {
                    loyaltyMember = (LoyaltyMember)ser.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                throw new Exception(
                    string.Format(
                        "Could not parse loyalty member to create xml for User Session Id '{0}'", userSessionId));
            }

            return loyaltyMember;
        }

        /// <summary>
        /// Moves the order-extension data from the old session ID to the new one by rewriting both
        /// the user ID and the browser session columns. This matches how
        /// UpdateUserSessionMemberData writes the same ID into both columns.
        /// </summary>
        public void ResetAssociatedUserSessionId(string oldSessionId, string newUserSessionId)
        {
            _data.Exec(string.Format(
                @"update 
                            tblOrderExData 
                        set
                            Order_strUserId={0},
                            OrderEx_strBrowserSession={0} 
                        where 
                            Order_strUserId={1}",
                Calrevel.Data.DCEngine.SQLServerStr(newUserSessionId),
                Calrevel.Data.DCEngine.SQLServerStr(oldSessionId)));
        }

    }
}
