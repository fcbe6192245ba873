/*
 * Communication settings for the sales server client in which decompression is always turned off.
 */
namespace Calrevel.Connect.SalesServerClient
{
    public class SalesServerCommunicationSettings : ISalesServerCommunicationSettings
    {
        public bool EnableDecompression
        {
            get
            {
                return false;
            }
        }
    }
}
