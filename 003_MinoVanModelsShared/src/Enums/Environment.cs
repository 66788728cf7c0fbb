/*
 * Deployment environments numbered 0 to 3; Production is 0, so it is the default.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum Environment
    {
        Production,
        Acceptance,
        Testing,
        Development
    }
}
