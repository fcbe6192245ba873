/*
 * One line item of a member's loyalty transaction history. It records the cinema and movie, each
 * with an alternate name, plus box office and concession values as decimals and points earned or
 * redeemed as doubles. It carries both a loyalty transaction ID and a Calrevel transaction number,
 * and two cinema identifiers. The debugger summary shows both transaction identifiers with the
 * cinema and the date.
 */
using System;
using System.Diagnostics;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Loyalty
{
    /// <summary>
    /// The debugger shows TransactionId labelled as LoyaltyId next to CalrevelTransNumber, which
    /// helps tell the two numbering schemes apart.
    /// </summary>
    [DebuggerDisplay("LoyaltyId = {TransactionId}, CalrevelId={CalrevelTransNumber}, Cinema={CinemaName}, Date={TransactionDate}")]
    public class MemberTransaction
    {
        public int TransactionId { get; set; }
        public int TransactionLineItem { get; set; }
        public DateTime TransactionDate { get; set; }
        public string CinemaName { get; set; }
        public string CinemaNameAlt { get; set; }
        public decimal BoxOfficeValue { get; set; }
        public decimal ConcessionsValue { get; set; }
        public double PointsRedeemed { get; set; }
        public double PointsEarned { get; set; }
        public int BalanceTypeId { get; set; }
        public string BalanceTypeName { get; set; }
        public string ItemName { get; set; }
        public string MovieName { get; set; }
        public string MovieNameAlt { get; set; }
        public string MovieCode { get; set; }
        public DateTime? SessionTime { get; set; }
        public string CalrevelTransNumber { get; set; }
        /// <summary>
        /// ConnectCinemaId and CinemaId are kept as separate values; nothing in this class converts
        /// one into the other.
        /// </summary>
        public string ConnectCinemaId { get; set; }
        public string CinemaId { get; set; }

        public Translatable GetCinemaDisplayName()
        {
            // Builds the name from the base and alternate values only, with no translation
            // collection; movie names use the same pattern.
            return new Translatable(CinemaName, CinemaNameAlt);
        }

        public Translatable GetMovieDisplayName()
        {
            return new Translatable(MovieName, MovieNameAlt);
        }
    }
}
