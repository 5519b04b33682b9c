/*
 * Rewrites the host of loopback requests to localhost plus a configured suffix, but only when
 * configuration enables a proxy and local bypass is off. The constructor reads
 * system.net:default_proxy and its proxy subsection. When enabled is false, it returns early and
 * leaves the proxy null, so SendAsync passes every request through unchanged. When enabled is
 * true, a missing proxy address throws ArgumentException. The suffix and the bypass flag then
 * decide at send time whether a request is rewritten.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace TaskManager.Extensions.Http.MessageHandlers
{
    public class EnableLoopbackProxyHttpMessageHandler : DelegatingHandler
    {
        private readonly IWebProxy _proxy;
        private readonly bool _bypassOnLocal;
        private readonly string _loopbackSuffix;

        public EnableLoopbackProxyHttpMessageHandler(IConfiguration configuration)
        {
            var useDefaultProxy = configuration.GetSection("system.net:default_proxy");
            // Defaults to true when use_default_credentials is absent, and it only affects the
            // WebProxy built below.
            var useDefaultCredentials = useDefaultProxy.GetValue<bool>("use_default_credentials", true);
            var proxyConfiguration = useDefaultProxy.GetSection("proxy");

            var useProxy = proxyConfiguration.GetValue<bool>("enabled");
            if (!useProxy)
            {
                return;
            }

            _bypassOnLocal = proxyConfiguration.GetValue<bool>("bypass_on_local");
            var proxyAddress = proxyConfiguration.GetValue<string>("proxy_address");
            // Whitespace or an absent value is rejected here, before the address is turned into a
            // Uri below.
            if (string.IsNullOrWhiteSpace(proxyAddress))
            {
                throw new System.ArgumentException("Proxy address is not set");
            }

            _loopbackSuffix = proxyConfiguration.GetValue<string>("loopback_suffix");
            _proxy = new WebProxy
            {
                Address = new(proxyAddress),
                BypassProxyOnLocal = _bypassOnLocal,
                UseDefaultCredentials = useDefaultCredentials
            };
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (_proxy != null &&
                request.RequestUri != null &&
                request.RequestUri.IsLoopback &&
                !_bypassOnLocal &&
                !string.IsNullOrEmpty(_loopbackSuffix))
            {
                var builder = new UriBuilder(request.RequestUri) { Host = $"localhost.{_loopbackSuffix}" };
                request.RequestUri = builder.Uri;
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
