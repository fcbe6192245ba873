/*
 * Sends a loyalty request message and returns its parsed response. The LoyaltyViaSalesServer
 * setting chooses the route: either the loyalty client runs in process, or the request goes
 * through a Sales Server client created for a configured default cinema. Both routes flatten the
 * message's parameters, execute, and then pass through ValidateClientResponse, which throws on a
 * non-zero client code or empty XML. The surviving XML is parsed by MsgReader into a result code
 * and descriptions, and failures surface as plain Exception instances rather than codes.
 */
namespace Calrevel.Connect.LoyaltyClient{
    using System;
    using Calrevel.Connect.Configuration;
    using Calrevel.Loyalty.Client;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Web.Repository;
    using Calrevel.Web.Utilities;
    using SalesServerClient;

    public class LoyaltyWebServiceClient : ILoyaltyWebServiceClient
    {
        private readonly ILoyaltyCommunicationSettings _loyaltyCommunicationSettings;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        /// <summary>
        /// The repository is used only on the Sales Server route, to look up the default cinema
        /// that the VSS client is created for.
        /// </summary>
        private readonly Calrevel.Web.Repository.IReadOnlyRepository<Cinema> _cinemaService;
        private readonly IVSSClientFactory _vssClientFactory;

        public LoyaltyWebServiceClient(ILoyaltyCommunicationSettings loyaltyCommunicationSettings,
                                        IClientApplicationIdentifiers clientApplicationIdentifiers,
                                        IReadOnlyRepository<Cinema> cinemaService,
                                        IVSSClientFactory vssClientFactory)
        {
            _loyaltyCommunicationSettings = loyaltyCommunicationSettings;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _cinemaService = cinemaService;
            _vssClientFactory = vssClientFactory;
        }

        /// <summary>
        /// A null request or null message throws ArgumentNullException naming the argument or
        /// property. The returned LoyaltyResultCode is read from the XML and is separate from the
        /// transport code already checked on either route.
        /// </summary>
        public LoyaltyWebServiceClientResponse ExecuteLoyaltyRequest(LoyaltyWebServiceClientRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetVariableName<LoyaltyWebServiceClientRequest>(() => request));
            }

            if (request.LoyaltyRequestMessage == null)
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<LoyaltyWebServiceClientRequest>(r => r.LoyaltyRequestMessage));
            }

            var responseXml = _loyaltyCommunicationSettings.LoyaltyViaSalesServer 
                                ? ExecuteRequestViaSalesServer(request)
                                : ExecuteRequestLocally(request);

            return BuildLoyaltyWebServiceClientResponse(responseXml);
        }

        /// <summary>
        /// Builds an in-process LoyaltyRequest and runs it with an empty first argument and the
        /// message's request type. It then scans the response params case-insensitively for
        /// responsemsg, which holds the XML, and responsedesc, which holds the description; if
        /// either name repeats, the last non-null value wins.
        /// </summary>
        private string ExecuteRequestLocally(LoyaltyWebServiceClientRequest request)
        {
            var loyaltyRequestMessage = request.LoyaltyRequestMessage;
            var loyaltyRequest = BuildLoyaltyRequest(loyaltyRequestMessage);

            var loyaltyRequestResultCodeInt = loyaltyRequest.Request("", loyaltyRequestMessage.RequestType);

            string loyaltyRequestDescription = string.Empty;
            string loyaltyResponseXml = string.Empty;
            // With no response params both strings stay empty, so validation fails on the empty
            // XML unless the result code has already failed.
            if (loyaltyRequest.ResponseParams != null)
            {
                foreach (Param param in loyaltyRequest.ResponseParams)
                {
                    if (param.Name != null && param.Name.Equals("responsemsg", StringComparison.OrdinalIgnoreCase) && param.Value != null)
                    {
                        loyaltyResponseXml = param.Value.ToString();
                    }

                    if (param.Name != null && param.Name.Equals("responsedesc", StringComparison.OrdinalIgnoreCase) && param.Value != null)
                    {
                        loyaltyRequestDescription = param.Value.ToString();
                    }
                }
            }

            ValidateClientResponse(loyaltyRequestResultCodeInt, loyaltyRequestDescription, loyaltyResponseXml);
            return loyaltyResponseXml;
        }

        /// <summary>
        /// Parameters come from two sources, a name/value list and a pipe-delimited string. Both
        /// are added through set_RequestParams, with the list entries first, so a later delimited
        /// entry with the same name is applied after them.
        /// </summary>
        private LoyaltyRequest BuildLoyaltyRequest(MsgBuilder loyaltyRequestMessage)
        {
            var loyaltyClientSettings = _loyaltyCommunicationSettings.LoyaltyLocalSettings;

            var loyaltyRequest = new LoyaltyRequest
            {
                ClientSettings = loyaltyClientSettings,
                ClientId = _clientApplicationIdentifiers.ClientId,
                AppID = _clientApplicationIdentifiers.ClientClass,
                ClientDataItems = loyaltyRequestMessage.RequestDataItemNodes,
                SkipParse = true //all of parameters are already in the intended format so the client does not need to reprocess them.
            };

            if(loyaltyRequestMessage.MsgParamListParameters != null)
            {
                foreach (var parm in loyaltyRequestMessage.MsgParamListParameters)
                {
                    var paramName = parm.Key;
                    var paramValue = parm.Value;
                    loyaltyRequest.set_RequestParams(paramName, paramValue);
                }
            }

            if (!string.IsNullOrWhiteSpace(loyaltyRequestMessage.RequestDelimParams))
            {
                var requestDelimParams = loyaltyRequestMessage.RequestDelimParams;
                // The leading pipe is stripped so the split starts with a name; for example,
                // "|A|1|B|2" yields A=1 and B=2.
                if (requestDelimParams.StartsWith("|"))
                {
                    requestDelimParams = requestDelimParams.Substring(1);
                }

                var delimParams = requestDelimParams.Split("|".ToCharArray());
                for (var index = 0; index < delimParams.Length; index += 2)
                {
                    // A trailing name without a value is skipped; for example, "A|1|" splits into
                    // A, 1 and an empty entry, and only A=1 is added.
                    if (delimParams.Length > index + 1)
                    {
                        var paramName = delimParams[index];
                        var paramValue = delimParams[index + 1];

                        loyaltyRequest.set_RequestParams(paramName, paramValue);
                    }
                }
            }

            return loyaltyRequest;
        }

        /// <summary>
        /// Folds each list parameter into the delimited string as name|value| and sends everything
        /// as one delimited string, together with the data item nodes, through a VSS client created
        /// for the default cinema.
        /// </summary>
        private string ExecuteRequestViaSalesServer(LoyaltyWebServiceClientRequest request)
        {
            var loyaltyRequestMessage = request.LoyaltyRequestMessage;
            var delimParams = loyaltyRequestMessage.RequestDelimParams;

            if(loyaltyRequestMessage.MsgParamListParameters != null)
            {
                foreach (var parm in loyaltyRequestMessage.MsgParamListParameters)
                {
                    var paramName = parm.Key;
                    // A pipe inside a value is written as ^~^ so it cannot be read as a separator,
                    // and a null value is sent as empty.
                    var paramValue = (parm.Value ?? string.Empty).Replace("|", "^~^");
                    
                    // This makes sure a separator precedes each pair; for example, null plus A=1
                    // gives "|A|1|", and "X|2" plus A=1 gives "X|2|A|1|".
                    if(delimParams == null || !delimParams.EndsWith("|"))
                    {
                        delimParams += "|";
                    }

                    delimParams += string.Format("{0}|{1}|", paramName, paramValue);
                }
            }

            var defaultCinemaId = _loyaltyCommunicationSettings.LoyaltyDefaultCinemaId;

            // A missing default cinema setting, or a cinema id not found in the repository, throws
            // before any Sales Server contact.
            if (string.IsNullOrWhiteSpace(defaultCinemaId))
            {
                throw new Exception("Unable to contact loyalty via Sales Server - no LoyaltyDefaultCinema configured");
            }

            var cinema = _cinemaService.GetById(defaultCinemaId);

            if(cinema == null)
            {
                throw new Exception(string.Format("Unable to contact loyalty via Sales Server - LoyaltyDefaultCinema {0} not found", defaultCinemaId));
            }

            var vssClient = _vssClientFactory.Create(cinema);
            var executeLoyaltyRequestResponse = vssClient.ExecuteLoyaltyRequest(loyaltyRequestMessage.RequestType, string.Empty, string.Empty, delimParams,
                                                                        loyaltyRequestMessage.RequestDataItemNodes);

            // A failed Sales Server call throws with its return code, which is distinct from the
            // loyalty response code validated afterwards.
            if (!executeLoyaltyRequestResponse.Succeeded)
            {
                throw new Exception(string.Format("Failed to execute loyalty request via Sales Server: Response code {0}", executeLoyaltyRequestResponse.ReturnCode));
            }

            var responseXml = executeLoyaltyRequestResponse.LoyaltyResponseXml;

            // The XML passes through SalesServerSafeString before validation and is returned in
            // that converted form.
            var loyaltyResponseXml = visVSSProxy.Utilities.SalesServerSafeString(responseXml);
            ValidateClientResponse(executeLoyaltyRequestResponse.LoyaltyResponseCode, string.Empty, loyaltyResponseXml);
            return loyaltyResponseXml;
        }

        /// <summary>
        /// The client code is checked before the XML, so a non-zero code is reported with its
        /// description even when XML is present. The Sales Server route passes an empty
        /// description.
        /// </summary>
        private void ValidateClientResponse(int loyaltyClientResultCode, string clientResponseDescription, string loyaltyResponseXml)
        {
            if (loyaltyClientResultCode != 0)
            {
                throw new Exception(string.Format("Unexpected error executing loyalty request - response code {0} - {1}", loyaltyClientResultCode, clientResponseDescription));
            }

            if (string.IsNullOrWhiteSpace(loyaltyResponseXml))
            {
                throw new Exception(string.Format("Unexpected error executing loyalty request - response xml is empty"));
            }
        }

        /// <summary>
        /// MsgReader.Response fills the result code and both descriptions through ref arguments
        /// that start as 0 and empty strings. The raw XML is kept alongside them.
        /// </summary>
        private LoyaltyWebServiceClientResponse BuildLoyaltyWebServiceClientResponse(string xml)
        {
            //I'm using the MsgReader from the loyalty client code to parse the responses.
            var resultCode = 0;
            var userFriendlyResultDescription = string.Empty;
            var resultDesc = string.Empty;

            MsgReader.Response(xml, ref resultCode, ref resultDesc, ref userFriendlyResultDescription);

            return new LoyaltyWebServiceClientResponse
            {
                LoyaltyResultCode = resultCode,
                ResultDescription = resultDesc,
                LoyaltyResponseXml = xml,
                UserFriendlyResultDescription = userFriendlyResultDescription
            };
        }
    }
}
