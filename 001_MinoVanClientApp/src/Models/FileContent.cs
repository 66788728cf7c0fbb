/*
 * Holds a file's content as a string along with its relative path.
 */
namespace MinoVan.Client.App.Models
{
    public class FileContent
    {
        public string RelativePath { get; set; }
        public string Content { get; set; }
    }
}
