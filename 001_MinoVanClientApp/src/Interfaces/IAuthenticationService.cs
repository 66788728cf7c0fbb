/*
 * Declares acquiring an MSAL authentication result and clearing the token cache, each for a given
 * MsalConfig.
 */
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MinoVan.Client.App.Models;

namespace MinoVan.Client.App.Interfaces
{
    public interface IAuthenticationService
    {
        Task<AuthenticationResult> AcquireToken(MsalConfig config);
        Task ClearTokenCache(MsalConfig config);
    }
}
