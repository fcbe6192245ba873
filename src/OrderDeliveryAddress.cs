/*
 * Holds a postal address plus phone and email, and formats or tests it. CopyFrom overwrites all
 * ten fields from another address, and it dereferences the other address without a null check.
 * DisplayAddress joins only Address1 to Address3. The physical-line list and
 * HasAnyPhysicalAddressLinesPopulated consider name, company, address lines, town, country and
 * postcode, but never phone or email.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect
{
    public class OrderDeliveryAddress
    {
        public void CopyFrom(OrderDeliveryAddress other)
        {
            Name = other.Name;
            CompanyName = other.CompanyName;
            Address1 = other.Address1;
            Address2 = other.Address2;
            Address3 = other.Address3;
            Town = other.Town;
            Country = other.Country;
            Postcode = other.Postcode;
            PhoneNumber = other.PhoneNumber;
            Email = other.Email;
        }

        public string Name { get; set; }

        public string CompanyName { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string Address3 { get; set; }

        public string Town { get; set; }

        public string Country { get; set; }

        public string Postcode { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Skips null or empty lines but keeps whitespace-only ones. Address1 "X", Address2 null
        /// and Address3 "Y" give "X, Y".
        /// </summary>
        public string DisplayAddress { get { return string.Join(", ", new[] { Address1, Address2, Address3 }.Where(a => !string.IsNullOrEmpty(a))); } }

        /// <summary>
        /// Places Town before Address3, and drops null, empty or whitespace-only lines. The result
        /// is materialised as a list.
        /// </summary>
        public IEnumerable<string> GetPopulatedPhysicalAddressLines()
        {
            return new[]
                {
                    Name,
                    CompanyName,
                    Address1,
                    Address2,
                    Town,
                    Address3,
                    Country,
                    Postcode
                }.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();
        }

        public bool HasAnyPhysicalAddressLinesPopulated
        {
            get
            {
                var physicalAddressLines = GetPopulatedPhysicalAddressLines();
                return physicalAddressLines.Any();
            }
        }
    }
}
