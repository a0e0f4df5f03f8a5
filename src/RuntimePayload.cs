using System;
using System.IO;
using System.Runtime.InteropServices;
namespace EvvaRia.Browser.Setup;
internal static class RuntimePayload
{
    // "x64", "arm64", "x86": the names that ResourceName and ValidateArchitecture take.
    internal static string CurrentArchitecture => RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();

    // Each package is a zip with EvvaRia.exe at its root, embedded by the build under this name.
    internal static string ResourceName(string architecture)
    {
        return "EvvaRia-" + architecture + ".zip";
    }

    // Reads the Machine field of the PE header, which follows the "PE\0\0" signature that the
    // offset at 0x3C points to.
    internal static void ValidateArchitecture(string appPath, string architecture)
    {
        ushort expected = architecture switch {
            "x86" => 0x014C,
            "x64" => 0x8664,
            "arm64" => 0xAA64,
            _ => 0
        };
        using var reader = new BinaryReader(File.OpenRead(appPath));
        reader.BaseStream.Position = 0x3C;
        reader.BaseStream.Position = reader.ReadInt32();
        if (reader.ReadUInt32() != 0x00004550 || reader.ReadUInt16() != expected)
        {
            throw new InvalidDataException("فایل اجرایی EvvaRia برای پردازندهٔ این رایانه ساخته نشده است.");
        }
    }
}
