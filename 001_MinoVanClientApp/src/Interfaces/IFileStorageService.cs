/*
 * Declares file operations addressed by relative path or by file descriptors. They read and write
 * content, read metadata, list files under a path and remove a file. A final member resolves a
 * FileDetail to a relative path.
 */
using MinoVan.Client.App.Models;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Interfaces
{
    public interface IFileStorageService
    {
        Task<string> GetFileContent(FileContent fileContent);
        Task<FileMetadataResult> GetFileMetadata(FileMetadata fileMetadata);
        bool RemoveFile(string relativePath);
        Task<bool> SetFileContent(FileContent fileContent);
        Task<string[]> GetFileList(string relativePath);
        string GetCorrectRelativePath(FileDetail fileDetail);
    }
}
