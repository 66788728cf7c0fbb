/*
 * Holds a static lock object and a static message handler that subclasses share across all
 * instances.
 */
using MinoVan.Client.App.Helpers;
using System.Net.Http;
using Xamarin.Essentials;

namespace MinoVan.Client.App.Services.HttpMessageHandlerProviders
{
    public class HttpMessageHandlerProviderBase
    {
        protected static readonly object _lock = new object();
        protected static HttpMessageHandler _httpMessageHandler;
    }
}
