/*
 * Holds sets of sessions judged similar to a reference session, and a grouping of sessions keyed
 * by the ticket type with the cheapest price. Similarity checks compare session IDs. The reference
 * session is ignored when deciding whether any similar sessions exist. The cheapest-price check
 * asks whether the grouping covers exactly the same sessions as the similar set.
 */
namespace Calrevel.Connect
{
    using System.Collections.Generic;
    using System.Linq;

    public class SimilarTicketPriceGroupedSessions
    {
        /// <summary>
        /// Kept only so its ID can be excluded when asking whether any similar sessions exist.
        /// </summary>
        private readonly Session _referenceSession;

        public SimilarTicketPriceGroupedSessions(Session referenceSession)
        {
            _referenceSession = referenceSession;
        }

        public IEnumerable<Session> Sessions { get; set; }

        public CheapestTicketPriceSessionGrouping CheapestTicketPriceSessionGrouping { get; set; }

        public bool HasAny
        {
            // Null sessions, or a set holding only the reference session, count as none.
            get { return Sessions != null && Sessions.Any(s => s.ID != _referenceSession.ID); }
        }

        /// <summary>
        /// It is in itself an indicator of similarity if the cheapest ticket price is obtainable for all the similar sessions.
        /// </summary>
        public bool IsCheapestTicketAvailableForAllSimilarSessions
        {
            get
            {
                // Both guards return false before any set comparison, so an absent or empty
                // grouping never counts as covering the sessions.
                if (!HasAny)
                    return false;

                if (CheapestTicketPriceSessionGrouping == null || !CheapestTicketPriceSessionGrouping.Any())
                    return false;

                // Compared as ID sets, so order and duplicates are ignored: grouping {B, A}
                // matches sessions {A, B}, but grouping {A} does not. The reference session is
                // included on both sides when present.
                var availableSessionIds = new HashSet<string>(CheapestTicketPriceSessionGrouping.Select(s => s.ID));
                var similarSessionIds = new HashSet<string>(Sessions.Select(s => s.ID));
                return availableSessionIds.SetEquals(similarSessionIds);
            }
        }
    }

    /// <summary>
    /// A list of sessions carrying a ticket-type key, so it can stand in wherever an IGrouping of
    /// sessions by ticket type is expected.
    /// </summary>
    public class CheapestTicketPriceSessionGrouping : List<Session>, IGrouping<SessionTicketType, Session>
    {
        private readonly SessionTicketType _key;

        public CheapestTicketPriceSessionGrouping(SessionTicketType key, IEnumerable<Session> sessions)
        {
            _key = key;
            AddRange(sessions);
        }

        public SessionTicketType Key
        {
            get { return _key; }
        }
    }

    public class SimilarSessions
    {
        private readonly Session _referenceSession;

        public SimilarSessions(Session referenceSession)
        {
            _referenceSession = referenceSession;
        }

        public IEnumerable<Session> Sessions { get; set; }

        public bool HasAny
        {
            // Same test as the cheapest-price variant: at least one session other than the
            // reference, by ID.
            get { return Sessions != null && Sessions.Any(s => s.ID != _referenceSession.ID); }
        }
    }
}
