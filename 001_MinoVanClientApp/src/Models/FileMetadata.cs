/*
 * Carries a file's relative path as its only field.
 */
namespace MinoVan.Client.App.Models
{
    public class FileMetadata
    {
        public string RelativePath { get; set; }
    }
}
