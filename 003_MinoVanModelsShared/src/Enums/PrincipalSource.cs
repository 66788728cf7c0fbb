/*
 * Principal origins: Native is 0, AzureAd is 1 and Ad is 2.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum PrincipalSource
    {
        Native,
        AzureAd,
        Ad
    }
}
