using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Helpers
{
    /// <summary>
    /// File access under the app's documents folder. Methods taking a relative path join it with
    /// that folder, and the work runs on the thread pool through Task.Run.
    /// </summary>
    public class FileSystemHelper
    {
        private static FileSystemHelper _instance;

        private readonly string _storageFolder;

        private FileSystemHelper()
        {
            _storageFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// FileSystemHelper
        /// </summary>
        public static FileSystemHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FileSystemHelper();
                }

                return _instance;
            }
        }
        /// <summary>
        /// savee file async
        /// </summary>
        /// <param name="data"></param>
        /// <param name="relativeFilePath"></param>
        /// <returns></returns>
        public async Task<string> SaveFileAsync(Stream data, string relativeFilePath)
        {
            // Never overwrites: if the file already exists, the stream is not read and the
            // existing path is still returned. Missing parent folders are created. The path is
            // kept in a local variable and returned after the task completes.
            string fullPath = Path.Combine(_storageFolder, relativeFilePath);

            await Task.Run(() =>
            {
                if (!File.Exists(fullPath))
                {
                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    }

                    using (var destination = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                    {
                        data.CopyTo(destination);
                    }
                }
            });

            return fullPath;
        }

        /// <summary>
        /// read fileasync
        /// </summary>
        /// <param name="relativeFilePath"></param>
        /// <returns></returns>
        public async Task<Stream> ReadFileAsync(string relativeFilePath)
        {
            var result = await Task.Run(() =>
            {
                string fullPath = Path.Combine(_storageFolder, relativeFilePath);

                // A missing file throws FileNotFoundException rather than returning null. The
                // caller owns the returned stream and must dispose it.
                if (!File.Exists(fullPath))
                {
                    throw new FileNotFoundException();
                }

                return File.OpenRead(fullPath);
            });

            return result;
        }

        /// <summary>
        /// open file async
        /// </summary>
        /// <param name="relativeFilePath"></param>
        /// <returns></returns>
        public async Task<Stream> OpenFileAsync(string relativeFilePath, FileMode mode = FileMode.OpenOrCreate, FileAccess fileAccess = FileAccess.ReadWrite)
        {
            var result = await Task.Run(() =>
            {
                string fullPath = Path.Combine(_storageFolder, relativeFilePath);

                if (!File.Exists(fullPath))
                {
                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    }

                    // File.Create opens read-write and ignores mode and fileAccess; those apply
                    // only to a file that already exists.
                    return File.Create(fullPath);
                }

                return File.Open(fullPath, mode, fileAccess);
            });

            return result;
        }

        /// <summary>
        /// MoveAsync
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <returns></returns>
        public async Task MoveAsync(string sourcePath, string destinationPath)
        {
            // Paths here are used as given and are not joined with the storage folder. File.Move
            // throws if the destination already exists.
            await Task.Run(() =>
            {
                if (!File.Exists(sourcePath))
                {
                    throw new FileNotFoundException();
                }
                File.Move(sourcePath, destinationPath);
            });
        }

        /// <summary>
        /// copy async
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <returns></returns>
        public async Task CopyAsync(string sourcePath, string destinationPath)
        {
            // Paths are used as given; an existing destination is overwritten.
            await Task.Run(() =>
            {
                if (!File.Exists(sourcePath))
                {
                    throw new FileNotFoundException();
                }
                File.Copy(sourcePath, destinationPath, true);
            });
        }

        /// <summary>
        /// delete file async
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task DeleteFileAsync(string filePath)
        {
            await Task.Run(() =>
            {
                // A missing file is not an error.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            });
        }

        /// <summary>
        /// get project impression path
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public string GetProjectImpressionPath(Guid projectId)
        {
           
            // Returns a full path, not a relative one, and does not create the folder.
            return Path.Combine(_storageFolder, "impression", $"{projectId}.png");
        }
        /// <summary>
        /// get files async
        /// </summary>
        /// <param name="relativeFolderPath"></param>
        /// <returns></returns>
        public async Task<IEnumerable<string>> GetFilesAsync(string relativeFolderPath)
        {
            var result = await Task.Run(() =>
            {
                string fullPath = Path.Combine(_storageFolder, relativeFolderPath);

                // Returns full paths and throws if the folder is missing. EnumerateFiles is lazy,
                // so the files are actually listed when the caller enumerates, after the task has
                // finished.
                return Directory.EnumerateFiles(fullPath);
            });

            return result;
        }

        /// <summary>
        /// file exists
        /// </summary>
        /// <param name="relativeFilePath"></param>
        /// <returns></returns>
        public bool FileExists(string relativeFilePath)
        {
            string fullPath = Path.Combine(_storageFolder, relativeFilePath);

            return File.Exists(fullPath);
        }
    }
}
