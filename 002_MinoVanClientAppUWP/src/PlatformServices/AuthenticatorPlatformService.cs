using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MinoVan.Client.App.UWP.PlatformServices
{
    /// <summary>
    /// The UWP-specific service used to handle "Authentication-related" functions.
    /// (Auth will use Microsoft Authentication Library https://docs.microsoft.com/en-us/azure/active-directory/develop/tutorial-v2-uwp)
    /// (Re Broker support: https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/wiki/Brokered-Auth-in-UWP)
    /// </summary>
    public sealed class AuthenticatorPlatformService : IAuthenticatorPlatformService
    {
        public async Task<AuthenticationResult> Authenticate(MsalConfig config)
        {
            try
            {
                IPublicClientApplication app = getPublicClientApplication(config);

                IAccount account = await GetCachedAccount(app, config);

                AuthenticationResult result = null;
                {
                    try
                    {
                        // ForceSilent always takes the silent branch, even with no cached account.
                        if (config.ForceSilent ||
                            account != null)
                        {   // If "silent" OR we were able to find an existing Account.
                            result = await app.AcquireTokenSilent(config.Scopes, account).ExecuteAsync();
                        }
                        else
                        {   // Otherwise we'll expect to have to prompt for authentication (user MFA).
                            // With no cached account the user is prompted unless
                            // ForceSilent is set.
                            result = await acquireInteractively(app, config, account);
                        }
                    }
                    catch (MsalUiRequiredException ex)
                    {   // If it can't be done quietly (or we've been explicitly forced to not have any GUI).
                        _ = ex;
                        // When ForceSilent is set the exception is swallowed and the method
                        // returns null, so callers must handle a null result.
                        if (!config.ForceSilent)
                        {
                            result = await acquireInteractively(app, config, account);
                        }
                    }
                }
                return result;
            }
            catch (MsalClientException ex) { throw ex; }
            catch (MsalServiceException ex) { throw ex; }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Removes every cached account for this app id, not just the configured user.
        /// </summary>
        public async Task ClearCache(MsalConfig config)
        {
            IPublicClientApplication app = getPublicClientApplication(config);
            var userAccounts = await app.GetAccountsAsync();

            foreach (var userAccount in userAccounts)
            {
                await app.RemoveAsync(userAccount);
            }
        }

        private async Task<IAccount> GetCachedAccount(IPublicClientApplication app, MsalConfig config)
        {
            System.Collections.Generic.IEnumerable<IAccount> accounts = await app.GetAccountsAsync();
            // With no UserObjectId, no cached account is used, so Authenticate goes interactive.
            if (accounts.Any() &&
                config.UserObjectId != null)
            {
                IAccount account = null;

                // First try for a tenant+user match which is more exact...
                if (config.UserObjectId != null &&
                    config.UserTenantId != null)
                {
                    // The identifier is matched as "<objectId>.<tenantId>", e.g. object "abc" and
                    // tenant "xyz" must give "abc.xyz".
                    account = accounts.FirstOrDefault(a => a.HomeAccountId.Identifier == config.UserObjectId + "." + config.UserTenantId);
                }

                // And if nothing tenant-specific was found, maybe we'll get lucky and match just on user...
                if (account == null &&
                    config.UserObjectId != null)
                {
                    // Falls back to the first account with this object id in any tenant.
                    account = accounts.FirstOrDefault(a => a.HomeAccountId.ObjectId == config.UserObjectId);
                }
                return account;
            }

            return null;
        }


        private async Task<AuthenticationResult> acquireInteractively(IPublicClientApplication app, MsalConfig config, IAccount account)
        {
            AcquireTokenInteractiveParameterBuilder builder = app.AcquireTokenInteractive(config.Scopes);

            if (account != null)
            {
                builder = builder.WithAccount(account);
            }

            // A null or empty list adds nothing to the builder.
            if (config.AdditionalScopesToConsent?.Any() == true)
            {
                builder = builder.WithExtraScopesToConsent(config.AdditionalScopesToConsent);
            }

            return await builder.ExecuteAsync();
        }


        /// <summary>
        /// A new client application is built on every call, so nothing here is kept between calls;
        /// accounts found later come from the token cache.
        /// </summary>
        private IPublicClientApplication getPublicClientApplication(MsalConfig config)
        {
            return
                PublicClientApplicationBuilder
                .Create(config.AppId)
                .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                .WithExperimentalFeatures(true)
                .WithBroker(true)
                .WithUseCorporateNetwork(false)
                .Build();
        }
    }
}
