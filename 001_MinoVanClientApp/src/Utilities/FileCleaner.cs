using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Xamarin.Essentials;
using Xamarin.Forms;

using MinoVan.Client.App.Interfaces;

namespace MinoVan.Client.App.Utilities
{
    /// <summary>
    /// Deletes all files and unused directories in the AppData folder.
    /// This keeps AppCenter and Crash Log files.
    /// </summary>
    public class FileCleaner
    {
        /// <summary>
        /// Set on each Execute call; files accessed within this span are kept.
        /// </summary>
        private TimeSpan _keepTimeSpan;
        /// <summary>
        /// Directories that should never be deleted
        /// </summary>
        private static readonly string[] _excludeDirs = {
            "Caches", // AppCenter files
            "Cookies", // Identity files
            "Preferences", // Identity files
            "WebKit", // Identity files
            "Microsoft" // Crash report files 
        };

        /// <summary>
        /// Files that should never be deleted.
        /// </summary>
        private static readonly List<string> _excludeList = new List<string>
        {
            "_accounts.txt",
        };

        /// <summary>
        /// Valid file extensions to search for.
        /// Only files of type that to be deleted.
        /// </summary>
        private static readonly string[] _fileExtensionList = {
            ".jpg",
            ".png",
            ".zip",
            ".pdf"
        };

        // List of directory paths that that should be deleted.
        // This will be filled recursively
        private List<string> _deleteDirPaths;

        // List of file paths that should be deleted
        private List<string> _deleteFilePaths;

        private ILoggerService _loggerService;
        private IPreferencesService _preferencesService;
        public FileCleaner()
        {
            // _excludeList is static, so every new FileCleaner adds today's log file name again
            // and the list keeps growing.
            _excludeList.Add($"{DateTime.Now.ToString("yyyyMMdd")}.log");

            _deleteDirPaths = new List<string>();
            _deleteFilePaths = new List<string>();
            _loggerService = DependencyService.Resolve<ILoggerService>();
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
        }

        // Remove all files. keep failesafe
        public void Execute(int daysToKeep = 30)
        {
            _loggerService.Log("FileCleaner started");
            this._keepTimeSpan = new TimeSpan(daysToKeep, 0, 0, 0);

            // If the app data folder does not exist there is nothing to clean
            var appDataDirectory = new DirectoryInfo(FileSystem.AppDataDirectory);
            if (!Directory.Exists(appDataDirectory.FullName))
                return;

            // Collects paths first and deletes afterwards, so enumeration never runs while files
            // are being removed. Files go before directories, so emptied directories can be
            // removed.
            recursivelyDeleteFilesFromDirectory(appDataDirectory);

            foreach (var f in _deleteFilePaths)
            {
                try
                {
                    if (File.Exists(f))
                    {
                        _loggerService.Log($"File deleted {f}");
                        File.Delete(f);
                    }
                }
                catch (Exception e)
                {
                    _loggerService.LogError("Error deleting file " + f, e);
                }
            }

            // Directory.Delete without recursion only removes empty directories. Child paths are
            // added before their parents, so children are removed first.
            foreach (var d in _deleteDirPaths)
            {
                try
                {
                    if (Directory.Exists(d))
                    {
                        _loggerService.Log($"Directory deleted {d}");
                        Directory.Delete(d);
                    }
                }
                catch (Exception e)
                {
                    _loggerService.LogError("Error deleting directory " + d, e);
                }
            }
        }


        /**
         * Recursively delete files from the App data directory.
         * 
         * If the directory is empty after deleting all files and all of it's subfolders
         * add the directory to a delete list
         * 
         */
        private bool recursivelyDeleteFilesFromDirectory(DirectoryInfo directory)
        {
            _loggerService.Log("FileCleaner checking " + directory.FullName);

            try
            {
                var didMatchFilesFromFolder = deleteFilesFromFolder(directory);

                var totalSubDirecotriesCount = 0;
                var emptySubDirectoriesCount = 0;
                foreach (var dir in directory.EnumerateDirectories().ToList<DirectoryInfo>())
                {
                    totalSubDirecotriesCount++;
                    // Excluded directories still count toward the total, so any parent that
                    // contains one is never treated as empty.
                    if (_excludeDirs.Any(e => e == dir.Name))
                        continue; // skip failesafe folders
                    var isDirEmpty = recursivelyDeleteFilesFromDirectory(dir);
                    // The app data root itself is never queued for deletion.
                    if (isDirEmpty && dir.FullName != FileSystem.AppDataDirectory)
                    {
                        emptySubDirectoriesCount++;
                        _deleteDirPaths.Add(dir.FullName);
                    }
                }

                // A folder is deletable only if every file in it was queued and every subfolder is
                // deletable. An empty folder counts as deletable.
                var isDeletable = (!didMatchFilesFromFolder && emptySubDirectoriesCount == totalSubDirecotriesCount);

                return isDeletable;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Delete From Folder if valid.
        /// 
        /// Returns true if any file in the folder is kept.
        /// </summary>
        private bool deleteFilesFromFolder(DirectoryInfo directory)
        {
            int numberOfFiles = 0;
            int numberOfMathcedFiles = 0;

            foreach (var file in directory.EnumerateFiles().ToList<System.IO.FileInfo>())
            {
                numberOfFiles++;

                // A file is queued only when it is not excluded, has one of the listed extensions
                // (case-sensitive) and was last accessed before the keep window.
                if (_excludeList.Any(f => f == file.Name) ||
                   _fileExtensionList.All(f => !file.Name.EndsWith(f)) ||
                   file.LastAccessTimeUtc >= DateTime.UtcNow.Subtract(_keepTimeSpan)
                   )
                    continue;

                numberOfMathcedFiles++;
                _deleteFilePaths.Add(file.FullName);
            }

            // Returns true when at least one file stays, which keeps the folder from being
            // deleted.
            return (numberOfFiles != numberOfMathcedFiles);
        }
    }
}
