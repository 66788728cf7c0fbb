/*
 * Summarizes a file lookup. A null path means no file; otherwise, whether the file exists follows
 * from its size.
 */
using System;

namespace MinoVan.Client.App.Models
{
    public class FileMetadataResult
    {
        public FileMetadataResult(string filePath, DateTime? lastModified = null, long? fileSize = null)
        {
            if (filePath == null)
            {
                Exists = false;
            }
            else
            {
                Size = fileSize ?? 0;
                // A missing size counts as 0, so a zero-byte file, or one with no size given, is
                // reported as not existing. LastModified keeps its default value when no time is
                // passed.
                Exists = Size > 0;
                FilePath = filePath;

                if (lastModified != null)
                    LastModified = (DateTime)lastModified;
            }
        }

        public bool Exists { get; set; }
        public string FilePath { get; set; }
        public DateTime LastModified { get; set; }
        public long Size { get; set; }
    }
}
