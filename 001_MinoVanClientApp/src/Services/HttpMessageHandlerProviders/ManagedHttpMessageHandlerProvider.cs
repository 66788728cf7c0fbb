/*
 * Builds a new HttpClientHandler on each call that stores cookies in the caller's container and
 * decompresses gzip responses.
 */
using MinoVan.Client.App.Interfaces;

using System.Net;

namespace MinoVan.Client.App.Services.HttpMessageHandlerProviders
{
    public class ManagedHttpMessageHandlerProvider : IHttpMessageHandlerProvider
    {
        public System.Net.Http.HttpMessageHandler GetHttpClientHandler(CookieContainer cookieContainer)
        {
            var handler = new System.Net.Http.HttpClientHandler
            {
                CookieContainer = cookieContainer,
                UseCookies = true,
                AutomaticDecompression = DecompressionMethods.GZip
            };
            // A fresh handler is returned every call; this class does not derive from
            // HttpMessageHandlerProviderBase or touch its shared handler.
            return handler;
        }
    }
}
