/*
 * Static helpers for files and folders: deleting and moving files, taking a name or extension out
 * of a path or URI, finding the user's Downloads folder, opening a file or folder in its default
 * app, and making a string usable as a file name. Deleting and launching go through the WinRT
 * StorageFile, StorageFolder and Launcher APIs; the rest use System.IO or plain string work. Most
 * helpers return early with an empty string, null or false on null or empty input, some after
 * logging a warning; CleanFileNameFromIllegalChars does not.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.System;
using Brimerix.Threading;

namespace Brimerix.UiCommon
{
    public class FileUtils
    {
        public static async Task DeleteFileAsync(FileInfo fileInfo)
        {
            // A null FileInfo or a missing file returns at once.
            if (fileInfo?.Exists != true) return;

            try
            {
                var storageFile = await StorageFile.GetFileFromPathAsync(fileInfo.FullName);
                // PermanentDelete bypasses the Recycle Bin. Only IOException is caught and logged
                // below, so other failures such as denied access reach the caller.
                await storageFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            catch (IOException ex)
            {
                Logger.Log(level_enum.Warning, $"Failed to delete file: ex={ex}");
            }
        }

        /// <summary>
        /// MoveFile is implemented by copy and delete because 'move file' isn't supported in WinRT/UWP
        /// </summary>
        public static async Task MoveFile(string sourceFile, string destinationFile)
        {
            // An empty path on either side makes the call a silent no-op: no copy, no log, no
            // exception.
            if (string.IsNullOrEmpty(sourceFile) || string.IsNullOrEmpty(destinationFile))
                return;

            bool destinationCreated = false;
            try
            {
                using (var sourceStream = File.Open(sourceFile, FileMode.Open))
                {
                    using (var destinationStream = File.Create(destinationFile))
                    {
                        destinationCreated = true;
                        await sourceStream.CopyToAsync(destinationStream);
                        sourceStream.Close();
                    }
                }
                // The source is deleted only once both streams are closed: the file cannot be
                // removed while its stream is open, and the copy is then written out in full.
                File.Delete(sourceFile);
            }
            catch (Exception)
            {
                // On any failure the copy this move made is removed, so a failed move never leaves
                // a half-written destination, nor removes one it did not write; the source is kept
                // and the exception is rethrown.
                if (destinationCreated && File.Exists(destinationFile))
                    File.Delete(destinationFile);
                Logger.Log("Problem moving " + sourceFile + " to " + destinationFile);
                throw;
            }
        }

        public static string GetFileNameFromFullPath(string fullPath)
        {
            if (String.IsNullOrEmpty(fullPath))
            {
                Logger.Log(level_enum.Warning, "got an empty or null path");
                return "";
            }

            // Takes the text after the last backslash: C:\docs\a.txt gives a.txt. A path with no
            // backslash, one only at index 0, or one ending in a backslash such as C:\docs\ comes
            // back whole; forward slashes are not split on.
            int lastIndex = fullPath.LastIndexOf(@"\");
            if (lastIndex > 0 && lastIndex < fullPath.Length - 1)
            {
                return fullPath.Substring(lastIndex + 1);
            }
            return fullPath;
        }

        public static async Task<bool> OpenFileFromPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // A missing or inaccessible file surfaces as an exception from GetFileFromPathAsync,
            // which is not caught here.
            var file = await StorageFile.GetFileFromPathAsync(path);
            if (file == null)
            {
                Logger.Log(level_enum.Warning, "can't open file at path: " + path);
                return false;
            }
            // The launch is not awaited, so true means the file was found, not that an app opened
            // it.
            Launcher.LaunchFileAsync(file);
            return true;
        }

        public static string GetFileExtension(string fileName)
        {
            string ext = null;

            if (string.IsNullOrEmpty(fileName))
                return null;

            // The dot must sit after index 0 and before the last character: a.txt gives txt and
            // archive.tar.gz gives gz, while .gitignore and file. give null.
            int lastIndex = fileName.LastIndexOf('.');
            if (lastIndex > 0 && lastIndex + 1 < fileName.Length)
            {
                ext = fileName.Substring(lastIndex + 1);
            }
            return ext;
        }

        public static string GetFileNameFromUri(Uri uri)
        {
            if (uri == null)
            {
                Logger.Log(level_enum.Info, "got null uri");
                return "";
            }

            string path = uri.LocalPath;
            int lastIndex = path.LastIndexOf("/");

            if (lastIndex > 0 && lastIndex < path.Length - 1)
            {
                return path.Substring(lastIndex + 1);
            }

            return uri.ToString();
        }

        /// <summary>
        /// Returns null, after a warning, when the default user's Downloads path is empty or that
        /// folder does not exist.
        /// </summary>
        public static string GetUserDownloadsFolderFullPath()
        {
            string downloadsFolderPath = UserDataPaths.GetDefault().Downloads;

            if (string.IsNullOrEmpty(downloadsFolderPath) || !Directory.Exists(downloadsFolderPath))
            {
                Logger.Log(level_enum.Warning, "path is either empty, null or doesn't exist: " + downloadsFolderPath);
                return null;
            }

            return downloadsFolderPath;
        }

        /// <summary>
        /// Being async void, it cannot be awaited, and an exception from GetFolderFromPathAsync
        /// goes to the synchronization context rather than back to the caller; LaunchFolderAsync is
        /// not awaited either.
        /// </summary>
        public static async void OpenFolderExplorer(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                Logger.Log(level_enum.Warning, "path is either empty, null or doesn't exist: " + path);
                return;
            }

            var folder = await StorageFolder.GetFolderFromPathAsync(path);
            Launcher.LaunchFolderAsync(folder);
        }

        public static string CleanFileNameFromIllegalChars(string input)
        {
            // Splitting on every invalid file-name character and rejoining with underscores turns
            // each such character into one underscore: a:b?c gives a_b_c and a::b gives a__b. A
            // null input throws NullReferenceException.
            return string.Join("_", input.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
