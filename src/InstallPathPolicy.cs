using System;
using System.IO;
using System.Linq;
namespace EvvaRia.Browser.Setup;
internal static class InstallPathPolicy
{
    // Returns the full path without a trailing separator. A root, or a folder that is, lies inside
    // or holds the browser's data, is refused: replacing it would delete the user's data.
    internal static string Normalize(string path, string dataDirectory)
    {
        var fullPath = Path.GetFullPath(path);
        if (string.Equals(fullPath, Path.GetPathRoot(fullPath), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("ریشهٔ دیسک را نمی‌توان محل نصب EvvaRia کرد.");
        }
        var directory = Full(path);
        var data = Full(dataDirectory);
        if (string.Equals(directory, data, StringComparison.OrdinalIgnoreCase) || IsInside(directory, data) || IsInside(data, directory))
        {
            throw new InvalidOperationException("محل نصب نباید پوشهٔ داده‌های کاربری EvvaRia را در بر گیرد یا درون آن باشد.");
        }
        return directory;
    }

    // A folder that is missing, empty or holds an EvvaRia install may be replaced or retired; any
    // other folder is refused, so that no file that is not EvvaRia's is deleted.
    internal static void ValidateContents(string directory)
    {
        if (Directory.Exists(directory) && Directory.EnumerateFileSystemEntries(directory).Any() &&
            !File.Exists(Path.Combine(directory, "EvvaRia.exe")))
        {
            throw new InvalidOperationException("پوشهٔ مقصد فایل‌های دیگری دارد؛ یک پوشهٔ خالی برگزینید.");
        }
    }

    // The same folder twice passes: that is a reinstall in place.
    internal static void RequireSeparateDirectories(string first, string second)
    {
        var a = Full(first);
        var b = Full(second);
        if (IsInside(a, b) || IsInside(b, a))
        {
            throw new InvalidOperationException("محل نصب نباید درون نصب دیگری از EvvaRia باشد یا آن را در بر گیرد.");
        }
    }

    private static string Full(string path)
    {
        return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    private static bool IsInside(string child, string parent)
    {
        return child.StartsWith(parent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
}
