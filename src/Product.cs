using System;
using System.IO;
namespace EvvaRia.Browser.Setup;
internal static class Product
{
    internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\EvvaRiaBrowser";

    // The build's Version gives both this and the packed EvvaRia.exe's FileVersion ("1.0.0" and
    // "1.0.0.0"), which ValidateInstalledApplication compares.
    internal static string Version { get; } = typeof(Product).Assembly.GetName().Version.ToString(3);

    // Where EvvaRia is installed now: the InstallLocation of the uninstall entry that
    // RegisterUninstall writes, else the default per-user folder.
    internal static string InstalledDirectory
    {
        get
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(UninstallKey);
            return key?.GetValue("InstallLocation") as string ?? Path.Combine(LocalData, "Programs", "EvvaRia");
        }
    }

    internal static string InstallDirectory { get; private set; } = InstalledDirectory;

    // The browser's user data lies outside every install folder, so no install or uninstall replaces it.
    internal static string DataDirectory => Path.Combine(LocalData, "EvvaRia", "User Data");

    internal static string LegacyInstallDirectory => Path.Combine(LocalData, "Programs", "ObraVo");

    private static string LocalData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    internal static void SelectInstallDirectory(string path)
    {
        InstallDirectory = InstallPathPolicy.Normalize(path, DataDirectory);
    }
}
