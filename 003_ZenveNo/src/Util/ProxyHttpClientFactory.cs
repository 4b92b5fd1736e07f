using System.Net;
using System.Net.Http;
using Flurl.Http.Configuration;
using MihaZupan;

namespace ZenveNo.Util {
    /// <summary>
    /// Flurl's HTTP handler with the account's proxy (type 0 http, 1 socks5; "host:port" or
    /// "host:port:user:password") and redirects as asked. The handler keeps its cookie container on:
    /// Flurl 2.4 fills the client's Cookies (the program's own jar) from it.
    /// </summary>
    public class ProxyHttpClientFactory : DefaultHttpClientFactory {
        readonly string proxy;
        readonly int proxyTypeId;
        readonly bool allowAutoRedirect;

        public ProxyHttpClientFactory(string proxy, int proxyTypeId, bool allowAutoRedirect) {
            this.proxy = proxy;
            this.proxyTypeId = proxyTypeId;
            this.allowAutoRedirect = allowAutoRedirect;
        }

        public override HttpMessageHandler CreateMessageHandler() {
            var handler = new HttpClientHandler {
                AllowAutoRedirect = allowAutoRedirect,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            if (!string.IsNullOrEmpty(proxy)) {
                var parts = proxy.Split(':');
                if (proxyTypeId == 1) {
                    handler.Proxy = parts.Length >= 4
                        ? new HttpToSocks5Proxy(parts[0], int.Parse(parts[1]), parts[2], parts[3])
                        : new HttpToSocks5Proxy(parts[0], int.Parse(parts[1]));
                }
                else {
                    var web = new WebProxy(parts[0], int.Parse(parts[1]));
                    if (parts.Length >= 4) web.Credentials = new NetworkCredential(parts[2], parts[3]);
                    handler.Proxy = web;
                }
                handler.UseProxy = true;
            }
            return handler;
        }
    }
}
