// Stand-in for the utility service's address validation that AddressService calls (POST
// address/validate, { Street, City, PostCode } to { ResultCode, Addresses }). It answers from the
// address list it is given: the addresses whose street (Address1), city and zip code equal the
// given ones, ignoring case and the fields left empty; ResultCode 0 (Ok) with them, 41
// (AddressNotFound) when none match, 1 (UnexpectedError) when every field is empty.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Rest.StandIn
{
    public class AddressServiceStandIn : JsonServerStandIn
    {
        private readonly List<Address> _addresses;

        /// <summary>
        /// Addresses separated by ';', each "Address1|Address2|Suburb|City|State|ZipCode".
        /// </summary>
        public AddressServiceStandIn(string addresses, int port)
            : base(port)
        {
            _addresses = (addresses ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((line, index) =>
                {
                    var fields = line.Split('|').Select(f => f.Trim()).Concat(Enumerable.Repeat("", 6)).ToArray();
                    return new Address { Address1 = fields[0], Address2 = fields[1], Suburb = fields[2], City = fields[3], State = fields[4], ZipCode = fields[5], ValidationReference = "A" + (index + 1) };
                }).ToList();
        }

        protected override object Answer(string method, string path, IDictionary<string, object> request)
        {
            if (method != "POST" || path != "address/validate")
            {
                return null;
            }
            string street = Text(request, "Street"), city = Text(request, "City"), postCode = Text(request, "PostCode");
            if (street == "" && city == "" && postCode == "")
            {
                return new { ResultCode = 1 };
            }
            var found = _addresses.Where(a => Matches(a.Address1, street) && Matches(a.City, city) && Matches(a.ZipCode, postCode)).ToArray();
            return new { ResultCode = found.Any() ? 0 : 41, Addresses = found };
        }

        private static bool Matches(string field, string given)
        {
            return given == "" || string.Equals(field, given, StringComparison.OrdinalIgnoreCase);
        }

        private class Address
        {
            public string Address1 { get; set; }
            public string Address2 { get; set; }
            public string Suburb { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string ZipCode { get; set; }
            public string ValidationReference { get; set; }
        }
    }
}
