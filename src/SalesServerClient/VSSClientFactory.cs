/*
 * Each Create gets a new proxy for the given cinema from the injected proxy factory and wraps it
 * in a new VSSClient, so no client is shared between calls.
 */
using visVSSProxy;

namespace Calrevel.Connect.SalesServerClient
{
    public class VSSClientFactory : IVSSClientFactory
    {
        private readonly IVSSProxyFactory _vssProxyFactory;

        public VSSClientFactory(IVSSProxyFactory vssProxyFactory)
        {
            _vssProxyFactory = vssProxyFactory;
        }

        public IVSSClient Create(Cinema cinema)
        {
            var vssProxy = _vssProxyFactory.Create(cinema);
            return new visVSSProxy.VSSClient(vssProxy);
        }
    }
}
