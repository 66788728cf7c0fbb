/*
 * Attachment kinds with explicit values 0 to 2; Attachment is the default.
 */
namespace MinoVan.Models.Shared.Enums
{
    public enum AttachmentType
    {
        Attachment = 0,
        Minutes = 1,
        Whiteboard = 2
    }
}
