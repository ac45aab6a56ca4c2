// Stand-in for the package identity and app data of Windows (Windows.ApplicationModel.Package, Windows.Storage),
// which exist only on Windows. The identity that Windows gives a packaged process is set by the caller here.
using System;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }

    public sealed class PackageId
    {
        public string FamilyName { get; set; }
    }
}

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        /// <summary>
        /// The package's per-user local folder, laid out as Windows lays it out.
        /// </summary>
        public StorageFolder LocalFolder => new StorageFolder(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", Windows.ApplicationModel.Package.Current.Id.FamilyName, "LocalState"));
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
