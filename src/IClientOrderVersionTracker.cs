/*
 * Reads and stores the client's last order update time; null is an allowed value both ways.
 */
using System;

namespace Calrevel.Connect
{
    public interface IClientOrderVersionTracker
    {
        DateTime? GetClientOrderLastUpdatedTime();
        void SetClientOrderLastUpdatedTime(DateTime? orderLastUpdatedTime);
    }
}
