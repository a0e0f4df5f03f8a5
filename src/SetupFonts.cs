using System.Drawing;
namespace EvvaRia.Browser.Setup;
internal static class SetupFonts
{
    // Segoe UI has the Persian letters and digits on Windows; where it is missing, GDI+ falls back to
    // the system's sans-serif font.
    internal static Font Create(float size, FontStyle style = FontStyle.Regular)
    {
        return new Font("Segoe UI", size, style, GraphicsUnit.Point);
    }
}
