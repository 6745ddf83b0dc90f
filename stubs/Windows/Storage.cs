// Stand-in for Windows' own storage API (Windows.Storage, WinRT): files and folders by path, the
// app's data folders and the user's known folders, over the machine's file system.
using System;
using System.IO;
using System.Threading.Tasks;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public interface IStorageItem
    {
        string Path { get; }
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public interface IStorageFolder : IStorageItem
    {
    }

    public enum StorageDeleteOption
    {
        Default,
        PermanentDelete
    }

    public sealed class StorageFile : IStorageFile
    {
        private StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Throws FileNotFoundException for a missing file, as Windows does.</summary>
        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            }
            return Task.FromResult(new StorageFile(IOPath.GetFullPath(path)));
        }

        /// <summary>ms-appx:/// is the app's install folder; ms-appdata:///local/ its local folder.</summary>
        public static Task<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            string root;
            if (uri.Scheme == "ms-appx")
            {
                root = AppDomain.CurrentDomain.BaseDirectory;
            }
            else if (uri.Scheme == "ms-appdata" && relative.StartsWith("local/"))
            {
                root = ApplicationData.Current.LocalFolder.Path;
                relative = relative.Substring("local/".Length);
            }
            else
            {
                throw new ArgumentException("Not an application URI: " + uri);
            }
            return GetFileFromPathAsync(IOPath.Combine(root, relative));
        }

        /// <summary>
        /// The option is ignored and the file is deleted outright, whereas Windows' Default option
        /// moves it to the Recycle Bin.
        /// </summary>
        public Task DeleteAsync(StorageDeleteOption option)
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }

    public sealed class StorageFolder : IStorageFolder
    {
        internal StorageFolder(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("The system cannot find the path specified.", path);
            }
            return Task.FromResult(new StorageFolder(IOPath.GetFullPath(path)));
        }
    }

    /// <summary>The app's own data folders, under the user's local application data.</summary>
    public sealed class ApplicationData
    {
        private ApplicationData()
        {
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        private static string PackageFolder => IOPath.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages",
            Windows.ApplicationModel.Package.Current.Id.FamilyName);

        public StorageFolder LocalFolder => new StorageFolder(IOPath.Combine(PackageFolder, "LocalState"));

        public StorageFolder LocalCacheFolder => new StorageFolder(IOPath.Combine(PackageFolder, "LocalCache"));
    }

    public sealed class UserDataPaths
    {
        private UserDataPaths()
        {
        }

        public static UserDataPaths GetDefault() => new UserDataPaths();

        public string Downloads => IOPath.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }
}
