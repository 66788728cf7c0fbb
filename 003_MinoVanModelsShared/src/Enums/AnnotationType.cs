/*
 * Annotation kinds: the first nine take implicit values 0 to 8, then come 20 to 23 and 99.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum AnnotationType
    {
        Highlight,
        Pen,
        Note,
        Ellipse,
        Rectangle,
        Line,
        TextHighlight,
        TextUnderline,
        TextStrikethrough,

        Squiggly = 20,
        Signature = 21,
        FreeText = 22,
        Arrow = 23,
        Unknown = 99
    }
}
