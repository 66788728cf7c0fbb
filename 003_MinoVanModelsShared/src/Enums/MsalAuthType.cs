/*
 * Two MSAL authentication modes: Login is 0 and AcquireToken is 1.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum MsalAuthType
    {
        Login, 
        AcquireToken
    }
}
