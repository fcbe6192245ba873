/*
 * Returns a new list holding the same two fixed mobile makes on every call; nothing is looked up.
 */
namespace Calrevel.Connect.Services
{
    using System.Collections.Generic;

    public class MobileDeviceService : IMobileDeviceService
    {
        public IEnumerable<string> GetAllMobileMakes()
        {
            var mobileMakes = new List<string> { "Alcatel", "Android" };

            return mobileMakes;
        }
    }
}
