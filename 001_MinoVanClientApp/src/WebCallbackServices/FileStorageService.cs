/*
 * Reads, writes, lists, deletes and inspects files addressed by paths relative to the app's
 * storage, and checks whether an attachment's file exists in its folder. Every method that takes a
 * relative path first passes it through ResolveRelativePath, which refuses parent-directory
 * segments before building the full path. Most operations run on a thread-pool thread through
 * Task.Run, and exceptions are rethrown to the awaiting caller. CheckFileExists builds on
 * GetFileList, and both attachment methods get their folder from AttachmentRelativePathHelper.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace MinoVan.Client.App.WebCallbackServices
{
    public class FileStorageService : IFileStorageService
    {
        public FileStorageService()
        {
        }

        /// <summary>
        /// Rejects any "/" or "\" separated segment that trims to "..", so "docs/../x" throws
        /// UnauthorizedAccessException while "docs/..a" passes. A null path skips the check and
        /// goes straight to GetFullPath.
        /// </summary>
        private static string ResolveRelativePath(string relativePath)
        {
            if (relativePath != null)
            {
                foreach (string segment in relativePath.Split('/', '\\'))
                {
                    if (segment.Trim() == "..")
                        throw new UnauthorizedAccessException("Relative path must not contain parent directory segments.");
                }
            }

            return SharedUtilityFunctions.GetFullPath(relativePath);
        }

        /// <summary>
        /// Gets the file content.
        /// </summary>
        /// <param name="fileContent">content of the file.</param>
        /// <returns></returns>
        public async Task<string> GetFileContent(FileContent fileContent)
        {
            // The file read runs on a thread-pool thread so the caller's thread is not blocked.
            return await Task.Run(() =>
            {
                try
                {
                    string appDataDirectory = FileSystem.AppDataDirectory;

                    string fileName = ResolveRelativePath(fileContent.RelativePath);

                    // A missing file yields the four-character text "null", not a null reference,
                    // so callers must compare against that string.
                    if (!SharedUtilityFunctions.FileExists(fileName))
                        return "null";

                    string fileText = System.IO.File.ReadAllText(fileName);

                    return fileText;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Sets the file content.
        /// </summary>
        /// <param name="fileContent">content of the file.</param>
        /// <returns></returns>
        public async Task<bool> SetFileContent(FileContent fileContent)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The path check runs before any directory is created or any file is written.
                    string fileName = ResolveRelativePath(fileContent.RelativePath);

                    if (!SharedUtilityFunctions.DirectoryExists(fileName))
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));

                    // WriteAllText creates the file or overwrites an existing one completely.
                    System.IO.File.WriteAllText(fileName, fileContent.Content);

                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Removes the file.
        /// </summary>
        /// <param name="relativePath">relativepath.</param>
        /// <returns></returns>
        public bool RemoveFile(string relativePath)
        {
            // Runs synchronously, unlike the other file operations here.
            try
            {
                string filePath = ResolveRelativePath(relativePath);

                // Returns true only when a file existed and was deleted; a missing file gives
                // false rather than an error.
                if (SharedUtilityFunctions.FileExists(filePath))
                {
                    File.Delete(filePath);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the file metadata.
        /// </summary>
        /// <param name="fileMetadata">file metadata.</param>
        /// <returns></returns>
        public async Task<FileMetadataResult> GetFileMetadata(FileMetadata fileMetadata)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // The path is validated before the directory step below can create any
                    // folders.
                    string filePath = ResolveRelativePath(fileMetadata.RelativePath);

                    if (!SharedUtilityFunctions.DirectoryExists(filePath))
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

                    // A missing file gives a result whose name, date and size are all null.
                    if (!SharedUtilityFunctions.FileExists(filePath))
                        return new FileMetadataResult(null, null, null);

                    FileInfo fileInfo = new FileInfo(filePath);
                    // The name is "MinoVan" followed by the relative path with leading slashes
                    // removed, e.g. "/docs/a.txt" becomes "MinoVandocs/a.txt".
                    string fileName = "MinoVan" + fileMetadata.RelativePath.TrimStart('/');
                    // GetLastWriteTime reports local time, and the size passed below is the file
                    // length in bytes.
                    DateTime modifiedON = File.GetLastWriteTime(filePath);
                    return new FileMetadataResult(fileName, modifiedON, fileInfo.Length);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Gets the file list.
        /// </summary>
        /// <param name="relativePath">relativepath.</param>
        /// <returns></returns>
        public async Task<string[]> GetFileList(string relativePath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    string folderPath = ResolveRelativePath(relativePath);
                    // A missing folder yields an empty array instead of an exception.
                    if (Directory.Exists(folderPath))
                    {
                        // EnumerateFiles lists only the folder's top level and returns full paths
                        // that begin with folderPath.
                        System.Collections.Generic.List<string> fileNameList = new System.Collections.Generic.List<string>(Directory.EnumerateFiles(folderPath));
                        return fileNameList.ToArray();
                    }
                    else
                    {
                        return new string[0];
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Returns the attachment's folder as given by AttachmentRelativePathHelper.
        /// </summary>
        public string GetCorrectRelativePath(FileDetail fileDetail)
        {
            AttachmentRelativePathHelper attachmentRelativePath = new AttachmentRelativePathHelper();

            string folderPath = attachmentRelativePath.GetFolderName(fileDetail);
            string _localFilePath = SharedUtilityFunctions.GetFullPath
                                     (folderPath, fileDetail.FileName);

            return folderPath;
        }

        /// <summary>
        /// Checks the file exists.
        /// </summary>
        /// <param name="fileDetail">file detail.</param>
        /// <returns></returns>
        public async Task<bool> CheckFileExists(FileDetail fileDetail)
        {
            AttachmentRelativePathHelper _attachmentRelativePath = new AttachmentRelativePathHelper();
            bool _fileExists = false;

            // The folder comes from the same helper that GetCorrectRelativePath uses, so both
            // methods agree on where an attachment lives.
            string _folderPath = _attachmentRelativePath.GetFolderName(fileDetail);

            // Matches on the path separator plus the file name, so "a.txt" does not match
            // "ba.txt". Desktop paths use the system's separator ('\\' on Windows); other devices use '/'.
            foreach (string item in await GetFileList(_folderPath))
            {
                // The loop does not stop at the first match, and a match on any entry leaves the
                // result true.
                if (Device.Idiom == TargetIdiom.Desktop)
                {
                    if (item.EndsWith(Path.DirectorySeparatorChar + fileDetail.FileName))
                    {
                        _fileExists = true;
                    }
                }
                else
                {
                    if (item.EndsWith("/" + fileDetail.FileName))
                    {
                        _fileExists = true;
                    }
                }
            }

            // False when the folder is missing or empty, because GetFileList then returns no
            // entries.
            return _fileExists;
        }
    }
}
