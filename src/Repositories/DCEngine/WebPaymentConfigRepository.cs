/*
 * Reads web payment gateway settings from tblWebPaymentConfig through the injected DCEngine. One
 * method loads the configuration for a cinema and card type through the spGetPayTypeBankService
 * stored procedure and parses its delimited text fields into typed settings. The other two run
 * plain queries, one for the active CalrevelWebPay link page and one for card types that have a
 * bank service. Each method turns a false return from GetList into an exception and disposes the
 * list it received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class WebPaymentConfigRepository : IWebPaymentConfigRepository
    {
        private readonly Data.DCEngine _data;

        public WebPaymentConfigRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Returns null when the procedure finds no row and throws when it finds more than one, so
        /// a non-null result is the single matching configuration.
        /// </summary>
        public WebPaymentConfiguration GetSingleOrDefaultConfiguration(string cinemaId, string paymentMethod)
        {
            // Values are passed as named stored-procedure parameters rather than spliced into SQL
            // text; the array goes by ref, as GetList's signature requires.
            DCProcedureParam[] parameters = 
                {
                    new DCProcedureParam("WebPay_strCardType", paymentMethod),
                    new DCProcedureParam("Cinema_strID", cinemaId)
                };
            
            DCList paymentConfigDataList = null;
            if (!_data.GetList("spGetPayTypeBankService", ref parameters, ref paymentConfigDataList))
            {
                throw new Exception(string.Format("Could not load web payment configuration data with Cinema Id '{0}' and Card Type '{1}'. Consult DCEngine error logs for details", cinemaId, paymentMethod));
            }

            using (paymentConfigDataList)
            {
                if (paymentConfigDataList.RowCount == 0)
                {
                    return null;
                }

                if (paymentConfigDataList.RowCount > 1)
                {
                    throw new Exception(string.Format("Could not load single web payment configuration data with Cinema Id '{0}' and Card Type '{1}'. More than 1 row returned.", cinemaId, paymentMethod));
                }

                var configuration = GetWebPaymentConfigurationFromDataList(paymentConfigDataList);

                return configuration;
            }
        }

        /// <summary>
        /// Parses the single row into a configuration. Text fields fall back to empty strings, and
        /// the Y flags are compared case-sensitively, so a missing 3-D Secure flag falls back to an
        /// empty string and gives false.
        /// </summary>
        private static WebPaymentConfiguration GetWebPaymentConfigurationFromDataList(DCList dcList)
        {
            var configuration = new WebPaymentConfiguration
                {
                    BankService= ((string) dcList.FieldValue("WebPay_strBankService")).Trim(),
                    Is3DSecureEnabled = dcList.FieldValueNoNull("WebPay_strCalrevel3DSecureEnabled", "").ToString() == "Y",
                    IsCreditCardTwoPhase = dcList.FieldValueNoNull("WebPay_strCCTwoPhase", "N").ToString() == "Y",
                    InputFields1 = (string)dcList.FieldValueNoNull("WebPay_strCalrevel3DSInputFields1", ""),
                    OutputFields1 = (string)dcList.FieldValueNoNull("WebPay_strCalrevel3DSOutputFields1", ""),
                    ReturnFields = (string)dcList.FieldValueNoNull("WebPay_strCalrevel3DSReturnFields", ""),
                    LinkPageVssParam = (string)dcList.FieldValueNoNull("WebPay_strLinkPageVssParam", "")
                };

            // Any value other than GET, in any letter case, gives Post, and a missing value falls
            // back to POST.
            var redirectMethodString = (string)dcList.FieldValueNoNull("WebPay_strCalrevel3DSRedirectMethod", "POST");

            if (redirectMethodString.ToUpperInvariant() == "GET")
            {
                configuration.RedirectMethod = RedirectMethods.Get;
            }
            else
            {
                configuration.RedirectMethod = RedirectMethods.Post;
            }

            var linkPageCollection = (string)dcList.FieldValueNoNull("WebPay_strLinkPage", "");
            // A value with semicolons gives both a list and a primary link page: a;b yields the
            // list [a, b] with LinkPage a. A value without a semicolon, including an empty one,
            // sets only LinkPage and leaves LinkPageCollection unset.
            if (linkPageCollection.Contains(";"))
            {
                configuration.LinkPageCollection = linkPageCollection.Split(';').ToList();
                configuration.LinkPage = configuration.LinkPageCollection.First();
            }
            else
            {
                configuration.LinkPage = linkPageCollection;
            }


            //Parse out the RedirectFields into an array.
            var redirectFields = (string)dcList.FieldValueNoNull("WebPay_strCalrevel3DSRedirectFields", "");
            	
            // Split always returns at least one element, so an empty field gives an array holding
            // one empty string, not an empty array.
            configuration.RedirectFields = redirectFields.Split(';');

            //Parse WebPay_strControlSettings field for values needed in redemption payment controller
            string controlSettings = (string)dcList.FieldValueNoNull("WebPay_strControlSettings", "");
            IDictionary<string, string> dictionary = StringUtilities.GetDictionaryFromPipeDelimitedList(controlSettings);
            // Each key is checked before it is read, so a missing key gives false instead of an
            // exception. The value matches Y in either case, so y also enables it.
            configuration.PaymentRequiresOrderContentXml = dictionary.ContainsKey("INCL_ORDERCONTENT") &&
                                                           string.Equals(dictionary["INCL_ORDERCONTENT"], "Y", StringComparison.OrdinalIgnoreCase);
            configuration.ExpandPackageTicketDetailsInOrderContentXml = dictionary.ContainsKey("EXPAND_PACKAGE_TICKET_DETAILS") &&
                                                                        string.Equals(dictionary["EXPAND_PACKAGE_TICKET_DETAILS"], "Y", StringComparison.OrdinalIgnoreCase);

            return configuration;
        }

        /// <summary>
        /// Takes the link page of the first active CalrevelWebPay row. It throws if the call fails,
        /// if there is no row, or if the address is empty.
        /// </summary>
        public string GetWebVPMServiceUrl()
        {
            DCList dataList = null;
            // TOP 1 without ORDER BY takes whichever active CalrevelWebPay row the server returns
            // first when several exist.
            if (!_data.GetList("SELECT TOP 1 WebPay_strLinkPage FROM tblWebPaymentConfig WHERE WebPay_strBankService = N'CalrevelWebPay' AND WebPay_strActive = N'Y'", ref dataList))
            {
                throw new Exception("Failed to load Web Payment Module row from tblWebPaymentConfig. Consult the DCEngine error log for details.");
            }

            string webVpmServiceUrl;
            using (dataList)
            {
                if (dataList.RowCount == 0)
                {
                    throw new Exception("Web Payment Module (CalrevelWebPay) row missing from tblWebPaymentConfig");
                }

                // RowCount was checked above, so this MoveNext lands on a row before its link page
                // is read.
                dataList.MoveNext();

                webVpmServiceUrl = (string) dataList.FieldValueNoNull("WebPay_strLinkPage");
            }

            // Checked after the using block, once the list is disposed; null and empty both throw.
            if (string.IsNullOrEmpty(webVpmServiceUrl))
            {
                throw new Exception("Web Payment Module (CalrevelWebPay) row from tblWebPaymentConfig has an empty service url (WebPay_strLinkPage)");
            }

            return webVpmServiceUrl;
        }

        /// <summary>
        /// Lists each distinct card type among active rows whose bank service is neither NULL nor
        /// empty; ISNULL folds NULL into the empty-string test. Returns an empty sequence, not
        /// null, when nothing matches.
        /// </summary>
        public IEnumerable<string> GetExternallyHostedPaymentMethods()
        {
            const string query = @"
SELECT DISTINCT WebPay_strCardType
FROM tblWebPaymentConfig
WHERE
    WebPay_strActive = N'Y'
    AND
    ISNULL(WebPay_strBankService, '') <> ''";

            DCList dataList = null;
            if (!_data.GetList(query, ref dataList))
            {
                throw new Exception("Failed to load Web Payment Module row from tblWebPaymentConfig. Consult the DCEngine error log for details.");
            }
            
            var cardTypes = new List<string>();
            using (dataList)
            {
                if (dataList.RowCount == 0)
                {
                    return Enumerable.Empty<string>();
                }

                while (dataList.MoveNext())
                {
                    cardTypes.Add((string) dataList.FieldValueNoNull("WebPay_strCardType"));
                }
            }

            return cardTypes;
        }
    }
}
