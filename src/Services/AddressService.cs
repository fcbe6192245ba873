/*
 * Checks whether any address module configuration is active, and validates a street, city and
 * postcode through a remote utility service. The service's result code is turned into a list of
 * addresses, an empty list or an exception. Both methods use only the dependencies set in the
 * constructor and keep no state between calls.
 */
namespace Calrevel.Connect.Services
{
using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Connect.DataContracts.Utility;
using Calrevel.Web;
using Calrevel.Web.Repository;

using ResultCode = Calrevel.Connect.DataContracts.ResultCode;

public class AddressService : IAddressService
{
    private const string ValidateAddressUri = "address/validate";

    private readonly Uri _utilityServiceUri;

    private readonly IJsonWebClient _jsonWebClient;

    private readonly IGetAllRepository<AddressModuleConfig> _repository;

    public AddressService(Uri utilitySvcUri, IJsonWebClient jsonWebClient, IGetAllRepository<AddressModuleConfig> repository)
    {
        this._utilityServiceUri = utilitySvcUri;
        this._jsonWebClient = jsonWebClient;
        _repository = repository;
    }

    public bool IsActive()
    {
        // One active configuration row is enough to return true; an empty repository returns
        // false.
        return _repository.GetAll().Where(a => a.IsActive).AsEnumerable().Any();
    }

    public IEnumerable<Address> ValidateAddress(string street, string city, string postcode)
    {
        var query = new ValidateAddressRequest()
                        {
                                      Street = street, City = city, PostCode = postcode, 
                                  };

        // The endpoint is built by joining the base URI's string form and the relative path, so
        // the base URI needs a trailing slash or the path is glued onto its last segment.
        var validateAddressResponse = this._jsonWebClient.MakeServiceRequest<ValidateAddressResponse>(this._utilityServiceUri + ValidateAddressUri, query);

        // Only Ok and AddressNotFound count as success, so callers can tell "no match" (an empty
        // list) apart from a service failure (an exception).
        switch (validateAddressResponse.ResultCode)
        {
            case ResultCode.Ok:
                // An Ok response without an address list becomes an empty sequence, so this method
                // never returns null.
                if (validateAddressResponse.Addresses != null)
                {
                    return validateAddressResponse.Addresses;
                }

                return Enumerable.Empty<Address>();

            case ResultCode.AddressNotFound:
                return Enumerable.Empty<Address>();

            default:
                throw new Exception("Error validating address. Result code: " + validateAddressResponse.ResultCode);
        }
    }
}
}
