/*
 * Sign-in methods; Microsoft is 0, so an unset field reads Microsoft.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum LoginType
    {
        Microsoft,
        Private,
        Demo
    }
}
