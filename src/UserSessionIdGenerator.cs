/*
 * Makes a new session id: a GUID as 32 hex digits without hyphens.
 */
using System;

namespace Calrevel.Connect
{
    static class UserSessionIdGenerator
    {
        public static string GenerateNew()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
