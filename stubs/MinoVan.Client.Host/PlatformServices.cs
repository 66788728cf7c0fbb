// Stand-in for 002's PlatformServices/AuthenticatorPlatformService.cs (Microsoft sign-in through MSAL and
// the Windows broker) and PlatformServices/LocalizationPlatformService.cs (Windows language settings).
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;

namespace MinoVan.Client.Host
{
    /// <summary>
    /// Signs in the account that the setting MINOVAN_MS_ACCOUNT (an e-mail address) names, as the
    /// interactive Microsoft sign-in would; its tokens are unsigned JWTs carrying that address. With
    /// the setting empty nobody signs in: the prompt ends as if the user closed it.
    /// </summary>
    public sealed class AuthenticatorPlatformService : IAuthenticatorPlatformService
    {
        // The token cache: the account signed in last, kept in the app's data folder until ClearCache,
        // as MSAL keeps its cache on the device across restarts.
        static string CacheFile => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "msal-account.txt");

        public Task<AuthenticationResult> Authenticate(MsalConfig config)
        {
            var email = File.Exists(CacheFile) ? File.ReadAllText(CacheFile) : null;
            if (email == null)
            {
                // Without a cached account a silent request gets no result, as in 002.
                if (config.ForceSilent)
                    return Task.FromResult<AuthenticationResult>(null);
                email = Environment.GetEnvironmentVariable("MINOVAN_MS_ACCOUNT");
                if (string.IsNullOrEmpty(email))
                    throw new MsalClientException(MsalError.AuthenticationCanceledError, "No Microsoft account to sign in: MINOVAN_MS_ACCOUNT is empty.");
                Console.WriteLine($"[Microsoft sign-in] {email}");
            }
            File.WriteAllText(CacheFile, email);

            var objectId = GuidOf(email).ToString();
            var tenantId = GuidOf(email.Substring(email.IndexOf('@') + 1)).ToString();
            var expiresOn = DateTimeOffset.UtcNow.AddHours(1);
            var token = Jwt(new
            {
                aud = config.AppId, name = email.Split('@')[0], email, upn = email, oid = objectId, tid = tenantId,
                scp = string.Join(" ", config.Scopes ?? new string[0]), exp = expiresOn.ToUnixTimeSeconds(), iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            });
            var account = new Account(email, new AccountId($"{objectId}.{tenantId}", objectId, tenantId));
            return Task.FromResult(new AuthenticationResult(token, false, objectId, expiresOn, expiresOn, tenantId, account, token,
                config.Scopes ?? new string[0], Guid.NewGuid()));
        }

        public Task ClearCache(MsalConfig config)
        {
            File.Delete(CacheFile);
            return Task.CompletedTask;
        }

        static Guid GuidOf(string text) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text.ToLowerInvariant())));

        static string Jwt(object claims) =>
            $"{Base64Url(new { alg = "none", typ = "JWT" })}.{Base64Url(claims)}.";

        static string Base64Url(object json) =>
            Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        sealed class Account : IAccount
        {
            public Account(string username, AccountId id) { Username = username; HomeAccountId = id; }
            public string Username { get; }
            public string Environment => "login.microsoftonline.com";
            public AccountId HomeAccountId { get; }
        }
    }

    /// <summary>The process's language stands for the user's Windows language.</summary>
    public sealed class LocalizationPlatformService : ILocalizationPlatformService
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ci;
            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }
    }
}
