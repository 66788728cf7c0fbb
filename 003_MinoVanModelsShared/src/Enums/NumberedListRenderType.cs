/*
 * Numbered list render styles; Mixed is 0, so it is the default.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum NumberedListRenderType
    {
        Mixed,
        Numbers,
        MixedRoman
    }
}
