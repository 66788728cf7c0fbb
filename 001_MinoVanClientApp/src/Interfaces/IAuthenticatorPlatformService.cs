/*
 * Declares authenticating with MSAL and clearing its cache, both parameterized by an MsalConfig.
 */
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MinoVan.Client.App.Models;

namespace MinoVan.Client.App.Interfaces
{
    public interface IAuthenticatorPlatformService
    {
        Task<AuthenticationResult> Authenticate(MsalConfig config);

        Task ClearCache(MsalConfig config);
    }
}
