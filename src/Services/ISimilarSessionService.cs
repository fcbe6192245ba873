/*
 * Declares lookups of sessions similar to a given one: today's for a sales channel, those on a
 * chosen day, and the matching dates. By default, all three keep non-allocated sessions and match
 * on price group.
 */
using System;
using System.Collections.Generic;

namespace Calrevel.Connect.Services
{
    public interface ISimilarSessionService
    {
        SimilarSessions GetTodaysSimilarSessions(Session session, string salesChannel, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true);
        IEnumerable<Session> GetSimilarSessionsForDay(Session session, DateTime day, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true);
        IEnumerable<DateTime> GetSimilarSessionDays(Session session, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true);
    }
}
