/*
 * Delegates token acquisition and cache clearing for an MSAL configuration to the injected
 * platform authenticator, returning its AuthenticationResult unchanged.
 */
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// All work is done by this injected service; this class adds no logic of its own.
        /// </summary>
        IAuthenticatorPlatformService _authenticator;

        public AuthenticationService(IAuthenticatorPlatformService authenticator)
        {
            _authenticator = authenticator;
        }

        public async Task<AuthenticationResult> AcquireToken(MsalConfig config)
        {
            return await _authenticator.Authenticate(config);
        }

        public async Task ClearTokenCache(MsalConfig config)
        {
            await _authenticator.ClearCache(config);
        }

    }
}
