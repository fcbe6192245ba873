/*
 * Spreads the concession rows read for an order across that order. Rows with SessionId zero become
 * gift store concessions, plain rows become the Concessions of their session, and package rows
 * become the PackageChildConcessions of a package parent ticket. Sessions named by a row but
 * missing from the order are created first, because the package step looks each one up with
 * Single. The working session list is then assigned back to order.Sessions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.Repositories.DbDataTypes
{
    internal class DbConcessionMapper
    {
        public static void LoadOrderDetailsFromDbConcessions(Order order, IEnumerable<DbConcession> dbConcessions)
        {
            // This is a copy of the order's sessions, so new sessions can be added here and the
            // whole list written back at the end.
            IList<SessionOrder> sessions = order.Sessions.ToList();

            var onlineStoreConcessions = dbConcessions.Where(c => c.IsOnlineStoreItem);
            foreach(var dbConcession in onlineStoreConcessions)
            {
                // GiftStoreConcessions is created only when there is a gift store row to add, so
                // an order without any keeps whatever value it had, null included.
                if (order.GiftStoreConcessions == null) { order.GiftStoreConcessions = new List<Concession>(); }

                var concession = new Concession();

                MapDbConcessionToConcession(dbConcession, concession);

                order.GiftStoreConcessions.Add(concession);
            }

            // From here on only session rows remain; the filter is lazy and runs again for each
            // later query over dbConcessions.
            dbConcessions = dbConcessions.Where(c => !c.IsOnlineStoreItem);
            
            //create sessions where they don't already exist
            var sessionIdsNotInSessionList = dbConcessions.Select(c => c.SessionId).Except(sessions.Select(s => s.Id));
            foreach (var id in sessionIdsNotInSessionList)
            {
                var session = new SessionOrder() { Id = id };
                sessions.Add(session);
            }

            var allConcessions = new List<Concession>();
            
            var nonTicketPackageItems = dbConcessions.Where(c => !c.IsTicketPackageItem);
            foreach (var dbConcession in nonTicketPackageItems)
            {
                var concession = new Concession();

                MapDbConcessionToConcession(dbConcession, concession);
                allConcessions.Add(concession);
            }
            
            //handle packages
            var packageGroupedConcessions = 
                dbConcessions.Where(c => c.IsTicketPackageItem).GroupBy(c => new {c.PackageGroupNumber, c.SessionId});
            foreach (var group in packageGroupedConcessions)
            {
                DbConcession firstChildConcession = group.First();
                SessionOrder session = sessions.Single(s => s.Id == firstChildConcession.SessionId);
                // SingleOrDefault throws if the session holds more than one ticket with the same
                // package group number.
                Ticket packageParentTicket = session.Tickets.SingleOrDefault(t => t.PacakgeGroupNumber == firstChildConcession.PackageGroupNumber);
                
                // A new parent ticket built here is added to the session's tickets, so its
                // child concessions stay with the session.
                if (packageParentTicket == null)
                {
                    packageParentTicket = new Ticket();

                    packageParentTicket.TicketTypeCode = firstChildConcession.TicketTypeCode;
                    packageParentTicket.SessionId = firstChildConcession.SessionId;
                    session.Tickets.Add(packageParentTicket);
                }

                var packageChildConcessions = new List<Concession>();
                foreach (var dbConcession in group)
                {
                    var concession = new Concession();

                    MapDbConcessionToConcession(dbConcession, concession);
                    packageChildConcessions.Add(concession);
                }

                // Replaces any children the ticket already had. Package rows never go into
                // allConcessions, so they do not appear in the session's Concessions.
                packageParentTicket.PackageChildConcessions = packageChildConcessions;
            }

            //add all these concessions into the sessions they belong to.
            foreach (var session in sessions)
            {
                var currentSession = session;
                // Every session's Concessions list is replaced, so a session with no matching rows
                // ends up with an empty list. currentSession gives the lambda its own copy of the
                // loop variable.
                session.Concessions = allConcessions.Where(c => c.SessionId == currentSession.Id).ToList();
            }

            order.Sessions = sessions;
        }

        private static void MapDbConcessionToConcession(DbConcession dbConcession, Concession concession)
        {
            concession.ItemCode = dbConcession.ItemCode;
            concession.ItemClassCode = dbConcession.ItemClassCode;
            concession.ItemSequence = dbConcession.ItemSequence;
            concession.SessionId = dbConcession.SessionId;
            concession.Description = dbConcession.Description;
            concession.DescriptionAlt = dbConcession.DescriptionAlt;
            concession.PriceEachInCents = dbConcession.PriceInCents;
            concession.Quantity = dbConcession.Quantity;
            // A missing loyalty points cost becomes zero. Id, TicketTypeCode and
            // PackageGroupNumber are not copied onto the Concession.
            concession.LoyaltyPointsCost = dbConcession.LoyaltyPointsCost ?? default(decimal);
            concession.DiscountInCents = dbConcession.DiscountInCents;
            concession.DiscountQuantity = dbConcession.DiscountQuantity;
            concession.DiscountReportCode = dbConcession.DiscountReportCode;
            concession.RecognitionId = dbConcession.RecognitionId;
            concession.RecognitionSequenceNumber = dbConcession.RecognitionSequenceNumber;
            concession.PromotionCode = dbConcession.PromotionCode;
            concession.PromotionReportCode = dbConcession.PromotionReportCode;
            concession.DeliveryCode = dbConcession.DeliveryCode;
            concession.PurchaseType = dbConcession.PurchaseType;
            concession.ShippingCode = dbConcession.ShippingCode;
            concession.HeadOfficeItemCode = dbConcession.HeadOfficeItemCode;
            concession.HOPK = dbConcession.HOPK;
            concession.IsElectronicallyDelivered = dbConcession.GetBarcodeFromVGC;
            concession.IsLoyaltyMembershipActivation = dbConcession.IsLoyaltyMembershipActivation;
        }
    }
}
