// Stand-in for the EvvaRia browser, which is not part of this repository: the setup packs this small
// window as EvvaRia.exe so that the install, its checks and "اجرای برنامه" have a real program to run.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        var label = new Label { Text = "EvvaRia " + version, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        Application.Run(new Form { Text = "EvvaRia", ClientSize = new Size(320, 120), Controls = { label } });
    }
}
