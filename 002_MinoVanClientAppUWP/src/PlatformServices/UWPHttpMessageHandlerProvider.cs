/*
 * Builds a single HttpClientHandler on first request, with cookies and GZip decompression, and
 * returns that stored handler on later calls.
 */
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Services.HttpMessageHandlerProviders;
using System.Net;
using System.Net.Http;

namespace MinoVan.Client.App.UWP.PlatformServices
{
    public sealed class UWPHttpMessageHandlerProvider : HttpMessageHandlerProviderBase, IHttpMessageHandlerProvider
    {
        /// <summary>
        /// The cookieContainer is only used when the handler is built; while a handler is stored,
        /// later arguments are ignored.
        /// </summary>
        public HttpMessageHandler GetHttpClientHandler(CookieContainer cookieContainer)
        {
            if (_httpMessageHandler == null)
            {
                lock (_lock)
                {
                    // This second check stops a thread that waited on the lock from replacing the
                    // handler another thread just built.
                    if (_httpMessageHandler == null)
                    {
                        // https://github.com/xamarin/Xamarin.Forms/pull/14021
                        _httpMessageHandler = new HttpClientHandler()
                        {
                            CookieContainer = cookieContainer,
                            UseCookies = true,
                            AutomaticDecompression = DecompressionMethods.GZip
                        };
                    }
                }
            }

            return _httpMessageHandler;
        }
    }
}
