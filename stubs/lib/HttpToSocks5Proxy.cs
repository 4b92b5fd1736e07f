// Stand-in for MihaZupan's HttpToSocks5Proxy: hands on to .NET's own socks5:// WebProxy.
using System;
using System.Net;

namespace MihaZupan
{
    public class HttpToSocks5Proxy : IWebProxy
    {
        readonly WebProxy proxy;

        public HttpToSocks5Proxy(string socks5Hostname, int socks5Port)
        {
            proxy = new WebProxy($"socks5://{socks5Hostname}:{socks5Port}");
        }

        public HttpToSocks5Proxy(string socks5Hostname, int socks5Port, string username, string password) : this(socks5Hostname, socks5Port)
        {
            proxy.Credentials = new NetworkCredential(username, password);
        }

        public ICredentials Credentials { get => proxy.Credentials; set => proxy.Credentials = value; }

        public Uri GetProxy(Uri destination) => proxy.GetProxy(destination);

        public bool IsBypassed(Uri host) => proxy.IsBypassed(host);
    }
}
