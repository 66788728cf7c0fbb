/*
 * Declares a factory for an HttpMessageHandler built around a caller-supplied CookieContainer.
 */
using System.Net;
using System.Net.Http;

namespace MinoVan.Client.App.Interfaces
{
    public interface IHttpMessageHandlerProvider
    {
        HttpMessageHandler GetHttpClientHandler(CookieContainer cookieStore);
    }
}
