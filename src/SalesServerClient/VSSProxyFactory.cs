/*
 * Builds a VSSProxy for a given cinema. Each proxy gets a SOAP provider pointed at the cinema's
 * web service URL, with a timeout taken from the cinema, and the decompression setting. The client
 * id comes from the injected identifiers and the server name from the cinema. The injected
 * settings are shared by every proxy this factory creates.
 */
using System;
using visVSSDataContract;
using visVSSProxy;
using visVSSSoap;

namespace Calrevel.Connect.SalesServerClient
{
    public class VSSProxyFactory : IVSSProxyFactory
    {
        readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        readonly ISalesServerCommunicationSettings _salesServerCommunicationSettings;

        public VSSProxyFactory(IClientApplicationIdentifiers clientApplicationIdentifiers, ISalesServerCommunicationSettings salesServerCommunicationSettings)
        {
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _salesServerCommunicationSettings = salesServerCommunicationSettings;
        }

        public VSSProxy Create(Cinema cinema)
        {
            if (cinema == null)
                throw new ArgumentNullException("cinema");

            // Any timeout of zero or below is passed on as -1. For example, 0 becomes -1 and 30000
            // stays 30000.
            int timeoutMillis = cinema.SalesServerWebServiceTimeoutInMillis > 0 ? cinema.SalesServerWebServiceTimeoutInMillis : -1;
            return new VSSProxy(new VSSSOAPProvider(cinema.SalesServerWebServiceUrl, timeoutMillis, _salesServerCommunicationSettings.EnableDecompression))
                   {
                       ClientId = _clientApplicationIdentifiers.ClientId,
                       ServerName = cinema.ServerName
                   };
        }
    }
}
