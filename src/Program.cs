using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace EvvaRia.Browser.Setup;
internal static class Program
{
    [STAThread]
    internal static int Main(string[] args)
    {
        // "--validate-payload" checks the embedded package for this processor; "--uninstall" is what
        // the uninstall entry runs from the installed Uninstall.exe. Neither shows the setup window.
        if (args.Length > 0 && args[0] == "--validate-payload")
        {
            try { SetupForm.ValidatePayload(); return 0; }
            catch (Exception ex) { Console.Error.WriteLine(ex.Message); return 1; }
        }
        if (args.Length > 0 && args[0] == "--uninstall")
        {
            try { Uninstall(); return 0; }
            catch (Exception ex) { MessageBox.Show(ex.Message, "EvvaRia"); return 1; }
        }
        Application.EnableVisualStyles();
        Application.Run(new SetupForm());
        return 0;
    }

    // Removes what the install made; the browser's user data (Product.DataDirectory) stays.
    private static void Uninstall()
    {
        using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Product.UninstallKey))
        {
            if (key is null) throw new InvalidOperationException("EvvaRia روی این رایانه نصب نیست.");
        }
        var installed = Product.InstalledDirectory;
        StopBrowser();
        if (Directory.Exists(installed)) DeleteDirectoryWithRetry(installed);
        foreach (var path in ShortcutPaths().Where(File.Exists))
        {
            File.Delete(path);
        }
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Product.UninstallKey);
    }

    internal static void StopBrowser()
    {
        foreach (var process in Process.GetProcessesByName("EvvaRia"))
        {
            using (process)
            {
                // A process that exits by itself before Kill has nothing left to stop.
                try { process.Kill(); }
                catch (InvalidOperationException) { }
                process.WaitForExit();
            }
        }
    }

    // Files that the browser or an antivirus scan has just closed can stay locked for a moment, so
    // the deletion is tried a few times before the error is passed on.
    internal static void DeleteDirectoryWithRetry(string path)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                Directory.Delete(path, true);
                return;
            }
            catch (Exception ex) when (attempt < 5 && ex is IOException or UnauthorizedAccessException)
            {
                Thread.Sleep(200 * attempt);
            }
        }
    }

    // A folder that this system does not have (Mono gives "" for Programs) gets no shortcut.
    internal static string[] ShortcutPaths()
    {
        return new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.Programs }
            .Select(Environment.GetFolderPath)
            .Where(folder => folder.Length > 0)
            .Select(folder => Path.Combine(folder, "EvvaRia.lnk"))
            .ToArray();
    }
}
