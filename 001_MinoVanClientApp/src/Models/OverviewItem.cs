/*
 * Describes one overview entry: an entity with its title, type, file and path details, topic
 * number and nesting depth. It also holds a selection flag and a whole-number download progress.
 */
using System;

namespace MinoVan.Client.App.Models
{
    public class OverviewItem
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string EntityType { get; set; }
        public string RelativePath { get; set; }
        public string FileName { get; set; }
        public string TopicNumber { get; set; }
        public int Depth { get; set; }
        public string FilePathOfCopy { get; set; }
        public bool CurrentlySelected { get; set; }

        public int DownloadProgress { get; set; }
    }
}
