namespace MinoVan.Models.Shared.Enums
{
    /// <summary>
    /// Principal kinds with explicit values; Undefined 0 is the default.
    /// </summary>
    public enum PrincipalType
    {
        Undefined = 0,
        User = 1,
        Group = 2,
        Secretary = 3,
    }
}
