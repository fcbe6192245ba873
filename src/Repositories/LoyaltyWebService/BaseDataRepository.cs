/*
 * Fetches loyalty reference data in one request to the loyalty web service and wraps it in a
 * BaseData object. A MsgBuilder request carrying the client class and optional POS type is sent
 * through the injected client, and MsgReader then parses the returned XML. A failure at either the
 * transport stage or the parse stage throws. Nothing is cached here, so each Get sends a new
 * request.
 */
using System;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class BaseDataRepository : IGetSingleRepository<BaseData>, IParametrisedGetSingleRepository<BaseData, string>
    {
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;

        public BaseDataRepository(
            IClientApplicationIdentifiers clientApplicationIdentifiers, ILoyaltyWebServiceClient loyaltyWebServiceClient)
        {
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
        }

        public BaseData Get()
        {
            return Get(null);
        }

        public BaseData Get(string posType)
        {
            // Only the CustomerRatings flag is set on the extra-data object passed to the builder.
            var extraData = new LoyaltyReferenceDataExtraData { CustomerRatings = true };
            MsgBuilder builder = new MsgBuilder();
            builder.BuildReturnReferenceData(_clientApplicationIdentifiers.ClientClass, posType, null, extraData);

            var response = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = builder });

            // A non-zero transport result or missing XML fails before parsing. The parser's own
            // code and message are then checked separately, and only that second failure carries
            // the service message.
            if (response.LoyaltyResultCode != 0 || response.LoyaltyResponseXml == null)
            {
                throw new Exception("Failed to load loyalty reference data");
            }

            int loyaltyCode = 0;
            string loyaltyMessage = null;
            LoyaltyReferenceData loyaltyReferenceData = MsgReader.LoadLoyaltyReferenceData(response.LoyaltyResponseXml, ref loyaltyCode, ref loyaltyMessage);

            if (loyaltyCode != 0 || loyaltyReferenceData == null)
            {
                throw new Exception("Failed to load loyalty reference data: " + loyaltyMessage);
            }

            return new BaseData(loyaltyReferenceData);
        }        
    }
}
