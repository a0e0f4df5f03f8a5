using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

// Product's install choice and the uninstall entry are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvvaRia.Browser.Setup.Tests;

// Each test points the user's local application data (Mono reads XDG_DATA_HOME) into its own
// temporary folder, and removes that folder and the uninstall entry when it ends.
public sealed class SetupTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "EvvaRiaTests-" + Guid.NewGuid().ToString("N"));

    public SetupTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "LocalData"));
        Directory.CreateDirectory(root);
    }

    public void Dispose()
    {
        Registry.CurrentUser.DeleteSubKeyTree(Product.UninstallKey, false);
        Directory.Delete(root, true);
    }

    [Fact]
    public void FolderChoiceAcceptsAFolderAndRefusesTheDataDirectoryAndRoots()
    {
        var folder = Path.Combine(root, "Apps", "EvvaRia");
        Product.SelectInstallDirectory(folder + Path.DirectorySeparatorChar);
        Assert.Equal(folder, Product.InstallDirectory);
        foreach (var refused in new[] { Product.DataDirectory, Path.Combine(Product.DataDirectory, "Default"), Path.GetDirectoryName(Product.DataDirectory)!, Path.GetPathRoot(root)! })
        {
            Assert.Throws<InvalidOperationException>(() => Product.SelectInstallDirectory(refused));
        }
        Assert.Equal(folder, Product.InstallDirectory);
    }

    [Fact]
    public void InstallPutsEvvaRiaInPlaceAndRetiresTheEarlierFolder()
    {
        var first = Path.Combine(root, "First", "EvvaRia");
        Product.SelectInstallDirectory(first);
        SetupForm.Install();
        Assert.True(File.Exists(Path.Combine(first, "EvvaRia.exe")));
        Assert.True(File.Exists(Path.Combine(first, "Uninstall.exe")));
        using (var key = Registry.CurrentUser.OpenSubKey(Product.UninstallKey)!)
        {
            Assert.Equal(first, key.GetValue("InstallLocation"));
            Assert.Equal(Product.Version, key.GetValue("DisplayVersion"));
        }

        var second = Path.Combine(root, "Second");
        Product.SelectInstallDirectory(second);
        SetupForm.Install();
        // Installing again into the same folder replaces it in place.
        SetupForm.Install();
        Assert.True(File.Exists(Path.Combine(second, "EvvaRia.exe")));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "First")));
        Assert.Equal(new[] { "First", "Second" }, Directory.GetDirectories(root).Select(Path.GetFileName).Where(name => name != "LocalData").OrderBy(name => name));
    }

    [Fact]
    public void InstallRefusesAFolderHoldingOtherFilesOrLyingInsideTheCurrentInstall()
    {
        var documents = Path.Combine(root, "Documents");
        var foreign = Path.Combine(documents, "notes.txt");
        Directory.CreateDirectory(documents);
        File.WriteAllText(foreign, "mine");
        Product.SelectInstallDirectory(documents);
        Assert.Throws<InvalidOperationException>(() => SetupForm.Install());
        Assert.Equal(new[] { foreign }, Directory.GetFileSystemEntries(documents));

        var current = Path.Combine(root, "Current");
        Product.SelectInstallDirectory(current);
        SetupForm.Install();
        Product.SelectInstallDirectory(Path.Combine(current, "Inner"));
        Assert.Throws<InvalidOperationException>(() => SetupForm.Install());
        Assert.False(Directory.Exists(Path.Combine(current, "Inner")));
    }

    [Fact]
    public void ActivateWithAFailingCheckRestoresTheEarlierFolders()
    {
        var staging = Path.Combine(root, "EvvaRia.staging");
        var target = Path.Combine(root, "EvvaRia");
        var rollback = Path.Combine(root, "ObraVo");
        foreach (var directory in new[] { staging, target, rollback })
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "EvvaRia.exe"), Path.GetFileName(directory));
        }
        Assert.Throws<InvalidDataException>(() => InstallTransaction.Activate(staging, target, rollback,
            () => throw new InvalidDataException(), Program.DeleteDirectoryWithRetry, (_, _) => { }));
        Assert.Equal("EvvaRia", File.ReadAllText(Path.Combine(target, "EvvaRia.exe")));
        Assert.Equal("ObraVo", File.ReadAllText(Path.Combine(rollback, "EvvaRia.exe")));
        Assert.Equal(new[] { target, rollback }, Directory.GetDirectories(root).OrderBy(path => path));
    }

    [Fact]
    public void ValidateArchitectureRefusesAnotherProcessorsPackage()
    {
        var other = RuntimePayload.CurrentArchitecture == "arm64" ? "x64" : "arm64";
        var appPath = Path.Combine(root, "EvvaRia.exe");
        using (var package = new ZipArchive(typeof(SetupForm).Assembly.GetManifestResourceStream(RuntimePayload.ResourceName(other))!))
        using (var app = package.GetEntry("EvvaRia.exe")!.Open())
        using (var file = File.Create(appPath))
        {
            app.CopyTo(file);
        }
        Assert.Throws<InvalidDataException>(() => RuntimePayload.ValidateArchitecture(appPath, RuntimePayload.CurrentArchitecture));
    }

    [Fact]
    public void PackageCheckPassesOnTheEmbeddedPackage()
    {
        Assert.Equal(0, Program.Main(new[] { "--validate-payload" }));
    }

    [Fact]
    public void StopBrowserEndsARunningEvvaRia()
    {
        // A native program named EvvaRia, as Mono names a managed one mono-sgen.
        var browser = Path.Combine(root, "EvvaRia");
        File.Copy("/bin/sleep", browser);
        using var process = Process.Start(browser, "300");
        Assert.True(Task.Run(Program.StopBrowser).Wait(TimeSpan.FromSeconds(30)));
        Assert.True(process.HasExited);
    }

    [Fact]
    public void UninstallRemovesTheInstallAndTheEntryAndKeepsTheUserData()
    {
        var target = Path.Combine(root, "EvvaRia");
        var preferences = Path.Combine(Product.DataDirectory, "Preferences");
        Directory.CreateDirectory(Product.DataDirectory);
        File.WriteAllText(preferences, "{}");
        Product.SelectInstallDirectory(target);
        SetupForm.Install();
        Assert.Equal(0, Program.Main(new[] { "--uninstall" }));
        Assert.False(Directory.Exists(target));
        Assert.Null(Registry.CurrentUser.OpenSubKey(Product.UninstallKey));
        Assert.True(File.Exists(preferences));
    }
}
