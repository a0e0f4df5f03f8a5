/*
 * Shows a borderless, right-to-left Persian setup window and runs the install from it. Clicking
 * install disables the controls, runs Install on a worker task and animates the progress bar until
 * it ends. Success turns the buttons into launch and close; failure shows the exception message
 * and allows a retry. Install holds a named mutex, extracts the embedded zip payload into a
 * staging folder beside the target, and checks the executable's architecture and version. It then
 * stops the running browser, hands the folders to InstallTransaction.Activate, and writes
 * shortcuts and a per-user uninstall registry entry. Product.InstallDirectory is the shared state:
 * the folder picker writes it, and the display and every install step read it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace EvvaRia.Browser.Setup;
internal sealed class SetupForm : Form
{
    internal static readonly Color Canvas = Color.FromArgb(10, 14, 22);
    internal static readonly Color CardSurface = Color.FromArgb(17, 23, 35);
    private static readonly Color CardBorder = Color.FromArgb(32, 44, 66);
    internal static readonly Color Accent = Color.FromArgb(56, 221, 242);
    internal static readonly Color AccentStrong = Color.FromArgb(103, 229, 246);
    internal static readonly Color TextPrimary = Color.FromArgb(248, 250, 252);
    private static readonly Color TextMuted = Color.FromArgb(148, 163, 184);
    private static readonly Color TextSubtle = Color.FromArgb(100, 116, 139);
    private readonly BrandCanvas brandRail = new();
    private readonly ApplePillButton installButton = new();
    private readonly ApplePillButton cancelButton = new();
    private readonly ApplePillButton choosePathButton = new();
    private readonly Label pathValue = new();
    private readonly Label statusLabel = new();
    private readonly Label percentLabel = new();
    private readonly Label statusMetaLabel = new();
    private readonly ModernProgressBar progress = new();
    /// <summary>
    /// Set only after a successful install; it turns the next install-button click into launching
    /// the installed program.
    /// </summary>
    private bool installationComplete;

    /// <summary>
    /// Builds the whole layout by hand in fixed pixel coordinates for an 840×520 client area at 96
    /// DPI; Dpi auto-scaling enlarges those coordinates on higher-DPI screens, so new bounds should
    /// also be given in 96-DPI units.
    /// </summary>
    internal SetupForm()
    {
        Text = "EvvaRia Setup " + Product.Version;
        ClientSize = new Size(840, 520);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MinimizeBox = true;
        StartPosition = FormStartPosition.CenterScreen;
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoScaleDimensions = new SizeF(96F, 96F);
        Font = SetupFonts.Create(9.0F);
        BackColor = Canvas;
        ForeColor = TextPrimary;
        
        Padding = new Padding(1);
        RightToLeft = RightToLeft.Yes;
        SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

        // Title Bar
        var titleBar = new Panel {
            BackColor = Canvas,
            Bounds = new Rectangle(1, 1, 838, 44)
        };
        // Pressing the bare title bar starts a window drag; the labels placed on it wire the same
        // handler because they would otherwise receive the press themselves.
        titleBar.MouseDown += BeginWindowDrag;

        // Rounded mac traffic lights on the left
        var closeBtn = new MacTrafficLightButton(Color.FromArgb(255, 95, 86), Color.FromArgb(224, 68, 62), true) { Bounds = new Rectangle(18, 16, 12, 12) };
        closeBtn.Click += (_, _) => Close();
        var minBtn = new MacTrafficLightButton(Color.FromArgb(255, 189, 46), Color.FromArgb(222, 161, 35), false) { Bounds = new Rectangle(38, 16, 12, 12) };
        minBtn.Click += (_, _) => WindowState = FormWindowState.Minimized;
        var maxBtn = new MacTrafficLightButton(Color.FromArgb(39, 201, 63), Color.FromArgb(26, 171, 41), false) { Bounds = new Rectangle(58, 16, 12, 12) };

        var titleLabel = MakeLabel("نصب EvvaRia", SetupFonts.Create(9.5F, FontStyle.Bold), TextPrimary, ContentAlignment.MiddleRight);
        titleLabel.RightToLeft = RightToLeft.Yes;
        titleLabel.Bounds = new Rectangle(660, 0, 160, 44);
        titleLabel.MouseDown += BeginWindowDrag;

        var versionLabel = MakeLabel("VERSION " + Product.Version, SetupFonts.Create(8.0F), TextSubtle, ContentAlignment.MiddleRight);
        versionLabel.RightToLeft = RightToLeft.Yes;
        versionLabel.Bounds = new Rectangle(540, 0, 115, 44);
        versionLabel.MouseDown += BeginWindowDrag;

        titleBar.Controls.Add(closeBtn);
        titleBar.Controls.Add(minBtn);
        titleBar.Controls.Add(maxBtn);
        titleBar.Controls.Add(titleLabel);
        titleBar.Controls.Add(versionLabel);

        // Brand Canvas (Aesthetic background)
        brandRail.BackColor = Canvas;
        brandRail.AccentColor = Accent;
        brandRail.Bounds = new Rectangle(0, 44, 840, 160);
        brandRail.MouseDown += BeginWindowDrag;

        // LoadEmbeddedLogo returns null instead of throwing when the resource is missing or
        // unreadable, so a bad logo cannot stop the form from opening.
        brandRail.LogoImage = LoadEmbeddedLogo();

        var brandTitle = MakeLabel("نصب EvvaRia", SetupFonts.Create(22.0F, FontStyle.Bold), TextPrimary, ContentAlignment.MiddleCenter);
        brandTitle.RightToLeft = RightToLeft.Yes;
        brandTitle.Bounds = new Rectangle(120, 112, 600, 38);
        brandTitle.MouseDown += BeginWindowDrag;

        brandRail.Controls.Add(brandTitle);

        // Setup Action Card (Outline minimalist card)
        var card = new Panel {
            BackColor = Canvas,
            Bounds = new Rectangle(0, 204, 840, 316),
            RightToLeft = RightToLeft.Yes
        };

        var pathCard = new OutlinePanel { 
            BackColor = CardSurface, 
            BorderColor = CardBorder,
            CornerRadius = 14,
            Bounds = new Rectangle(140, 16, 560, 64),
            RightToLeft = RightToLeft.Yes
        };

        // Sits near the right edge of the 560-pixel-wide card, where right-to-left reading starts.
        var accentLine = new Panel { BackColor = Accent, Bounds = new Rectangle(544, 16, 3, 32) };

        var pathTitle = MakeLabel("مسیر نصب برنامه:", SetupFonts.Create(8.0F, FontStyle.Bold), TextMuted, ContentAlignment.MiddleRight);
        pathTitle.RightToLeft = RightToLeft.Yes;
        pathTitle.Bounds = new Rectangle(136, 11, 394, 18);

        // Shows the current target; ChooseInstallPath refreshes it after each accepted folder
        // change.
        pathValue.Text = Product.InstallDirectory;
        pathValue.Font = SetupFonts.Create(8.5F);
        pathValue.ForeColor = TextPrimary;
        pathValue.TextAlign = ContentAlignment.MiddleLeft;
        // Left-to-right so a Windows path reads in its normal order; AutoEllipsis shortens long
        // paths to fit the 394-pixel width.
        pathValue.RightToLeft = RightToLeft.No;
        pathValue.AutoEllipsis = true;
        pathValue.Bounds = new Rectangle(136, 33, 394, 22);

        ConfigureActionButton(choosePathButton, "انتخاب پوشه", false);
        choosePathButton.Bounds = new Rectangle(14, 10, 112, 44);
        choosePathButton.Click += ChooseInstallPath;

        pathCard.Controls.Add(accentLine);
        pathCard.Controls.Add(pathTitle);
        pathCard.Controls.Add(pathValue);
        pathCard.Controls.Add(choosePathButton);

        statusLabel.Text = "آمادهٔ نصب";
        statusLabel.Font = SetupFonts.Create(9.5F, FontStyle.Bold);
        statusLabel.ForeColor = TextPrimary;
        statusLabel.RightToLeft = RightToLeft.Yes;
        statusLabel.TextAlign = ContentAlignment.MiddleCenter;
        statusLabel.Bounds = new Rectangle(140, 96, 560, 24);

        percentLabel.Text = "";
        percentLabel.Font = SetupFonts.Create(10.0F, FontStyle.Bold);
        percentLabel.ForeColor = Accent;
        percentLabel.RightToLeft = RightToLeft.No;
        percentLabel.TextAlign = ContentAlignment.MiddleLeft;
        percentLabel.UseCompatibleTextRendering = true;
        // Shares the status row but covers only x 140–220; while the percentage shows,
        // InstallClick moves the status label to start at x 230 so the two do not overlap.
        percentLabel.Bounds = new Rectangle(140, 96, 80, 24);

        progress.Bounds = new Rectangle(140, 126, 560, 6);
        progress.RightToLeft = RightToLeft.Yes; // RTL from right to left (sequence 0 -> 100)
        progress.TrackColor = Color.FromArgb(20, 26, 36);
        progress.FillColor = Color.FromArgb(0, 122, 255); // macOS sharp blue progress

        statusMetaLabel.Text = "";
        statusMetaLabel.Font = SetupFonts.Create(8.0F);
        statusMetaLabel.ForeColor = Color.FromArgb(255, 118, 128);
        statusMetaLabel.RightToLeft = RightToLeft.Yes;
        statusMetaLabel.TextAlign = ContentAlignment.MiddleCenter;
        statusMetaLabel.AutoEllipsis = true;
        statusMetaLabel.Bounds = new Rectangle(120, 140, 600, 20);
        // Hidden until an error needs showing; both install failures and folder-choice failures
        // write their message here in red.
        statusMetaLabel.Visible = false;

        ConfigureActionButton(installButton, "نصب برنامه", true);
        installButton.Bounds = new Rectangle(430, 176, 170, 42);
        installButton.Click += InstallClick;

        ConfigureActionButton(cancelButton, "انصراف", false);
        cancelButton.Bounds = new Rectangle(240, 176, 170, 42);
        cancelButton.Click += (_, _) => Close();

        // Enter triggers the install button and Escape triggers the cancel button's Close.
        AcceptButton = installButton;
        CancelButton = cancelButton;

        card.Controls.Add(pathCard);
        card.Controls.Add(statusLabel);
        card.Controls.Add(percentLabel);
        card.Controls.Add(progress);
        card.Controls.Add(statusMetaLabel);
        card.Controls.Add(installButton);
        card.Controls.Add(cancelButton);

        Controls.Add(titleBar);
        Controls.Add(brandRail);
        Controls.Add(card);
    }

    protected override CreateParams CreateParams {
        get {
            // WinForms reads this when the window handle is created, so the extra class style
            // applies from the first display onward.
            var createParams = base.CreateParams;
            createParams.ClassStyle |= 0x00020000; // CS_DROPSHADOW
            return createParams;
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using (var framePen = new Pen(CardBorder))
        {
            // Draws the one-pixel frame along the client edge; subtracting 1 keeps the right and
            // bottom lines inside, since DrawRectangle covers width+1 by height+1 pixels.
            e.Graphics.DrawRectangle(framePen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }
    }

    /// <summary>
    /// Maps each ASCII digit to its Persian digit and appends the Arabic percent sign; other
    /// characters such as a minus sign pass through unchanged. Example: 18 gives ۱۸٪.
    /// </summary>
    private static string FormatPercent(int percent)
    {
        string input = percent.ToString();
        char[] persianDigits = new[] { '۰', '۱', '۲', '۳', '۴', '۵', '۶', '۷', '۸', '۹' };
        var result = new char[input.Length] ;
        for (int i = 0; i < input.Length; i++)
        {
            if (input[i] >= '0' && input[i] <= '9')
                result[i] = persianDigits[input[i] - '0'];
            else
                result[i] = input[i];
        }
        return new string(result) + "٪";
    }

    /// <summary>
    /// An async void handler has no caller to receive an exception, so the install's failures are
    /// all caught inside this method.
    /// </summary>
    private async void InstallClick(object? sender, EventArgs e)
    {
        // After a successful install, the same button starts the installed executable and closes
        // setup.
        if (installationComplete)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(Product.InstallDirectory, "EvvaRia.exe")) { UseShellExecute = true });
            Close();
            return;
        }

        // Locking all three buttons blocks a second concurrent install and any folder change while
        // Install reads Product.InstallDirectory.
        installButton.Enabled = false;
        cancelButton.Enabled = false;
        choosePathButton.Enabled = false;
        brandRail.IsSpinning = true;
        
        progress.Value = 10;
        percentLabel.Text = FormatPercent(10);
        statusLabel.TextAlign = ContentAlignment.MiddleRight;
        // Narrowed and right-aligned so it clears the percentage label at x 140–220; success and
        // failure both restore the full 560-pixel width.
        statusLabel.Bounds = new Rectangle(230, 96, 470, 24);
        statusLabel.ForeColor = Color.FromArgb(198, 215, 219);
        statusLabel.Text = "در حال نصب و آماده‌سازی برنامه…";
        statusMetaLabel.Visible = false;
        statusMetaLabel.Text = "";

        try
        {
            // Install runs on a thread-pool thread so the window keeps painting; the awaits below
            // resume on the UI thread, where the control updates must run.
            var worker = Task.Run(Install);
            var visualProgress = 10;
            while (!worker.IsCompleted)
            {
                // Wakes every 120 ms or as soon as the worker ends. The bar is time-driven, not
                // tied to real work: from 10 it climbs by 8 per tick (18, 26, … 90), reaches 90
                // after ten ticks and holds there until the install ends.
                await Task.WhenAny(worker, Task.Delay(120));
                if (visualProgress < 90)
                {
                    visualProgress += 8;
                    progress.Value = visualProgress;
                    percentLabel.Text = FormatPercent(visualProgress);
                }
            }
            // The task has already completed; awaiting it rethrows any exception from Install so
            // the catch below reports it.
            await worker;
            progress.Value = 100;
            percentLabel.Text = "";
            brandRail.IsSpinning = false;
            installationComplete = true;
            statusLabel.TextAlign = ContentAlignment.MiddleCenter;
            statusLabel.Bounds = new Rectangle(140, 96, 560, 24);
            statusLabel.ForeColor = Accent;
            statusLabel.Text = "نصب با موفقیت انجام شد.";
            statusMetaLabel.Visible = false;
            statusMetaLabel.Text = "";
            installButton.Text = "اجرای برنامه";
            installButton.Enabled = true;
            cancelButton.Text = "بستن";
            cancelButton.Enabled = true;
        }
        catch (Exception ex)
        {
            // Failure resets the bar and re-enables every button, folder choice included, so the
            // target can be changed before retrying; installationComplete stays false, so the next
            // click installs again.
            progress.Value = 0;
            percentLabel.Text = "";
            brandRail.IsSpinning = false;
            statusLabel.TextAlign = ContentAlignment.MiddleCenter;
            statusLabel.Bounds = new Rectangle(140, 96, 560, 24);
            statusLabel.ForeColor = Color.FromArgb(255, 118, 128);
            statusLabel.Text = "نصب انجام نشد.";
            statusMetaLabel.Visible = true;
            // Install throws Persian messages of its own, such as the busy-mutex text, so the raw
            // exception message is shown as is.
            statusMetaLabel.Text = ex.Message;
            installButton.Text = "تلاش دوباره";
            installButton.Enabled = true;
            cancelButton.Enabled = true;
            choosePathButton.Enabled = true;
        }
    }

    private void ChooseInstallPath(object? sender, EventArgs e)
    {
        using var dialog = new FolderBrowserDialog {
            Description = "محل نصب EvvaRia را انتخاب کنید.",
            SelectedPath = Product.InstallDirectory,
            ShowNewFolderButton = true
        };
        // A cancelled dialog leaves the chosen path and the display untouched.
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            // Makes the path absolute so the name and equality checks below compare like with
            // like.
            var selectedPath = Path.GetFullPath(dialog.SelectedPath);
            // Unless the chosen folder is already named EvvaRia or is the current install folder,
            // a EvvaRia subfolder is added, so picking "D:\Apps" installs into "D:\Apps\EvvaRia"
            // rather than filling the parent folder.
            var leaf = Path.GetFileName(selectedPath.TrimEnd(Path.DirectorySeparatorChar));
            // TrimEnd matters here: for D:\Apps\ GetFileName would return an empty name, while the
            // trimmed path yields Apps. Matching Product.InstalledDirectory lets the existing
            // install folder be reselected as is, whatever its name.
            if (!string.Equals(leaf, "EvvaRia", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(selectedPath, Product.InstalledDirectory, StringComparison.OrdinalIgnoreCase))
            {
                selectedPath = Path.Combine(selectedPath, "EvvaRia");
            }
            // SelectInstallDirectory may reject the path; its exception message then shows in the
            // meta label, and the displayed path keeps its previous value.
            Product.SelectInstallDirectory(selectedPath);
            pathValue.Text = Product.InstallDirectory;
            statusMetaLabel.Visible = false;
        }
        catch (Exception ex)
        {
            statusMetaLabel.Text = ex.Message;
            statusMetaLabel.Visible = true;
        }
    }

    /// <summary>
    /// Only the left button starts a move.
    /// </summary>
    private void BeginWindowDrag(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left)
        {
            return;
        }
        // Capture is released before the message is sent to the form's own handle, so the pressed
        // control no longer holds the mouse.
        NativeMethods.ReleaseCapture();
        NativeMethods.SendMessage(Handle, 0x00A1, new IntPtr(0x0002), IntPtr.Zero);
    }

    /// <summary>
    /// Transparent background lets the parent panel's colour show through; compatible rendering
    /// draws the text with GDI+.
    /// </summary>
    private static Label MakeLabel(string text, Font font, Color color, ContentAlignment alignment)
    {
        return new Label {
            Text = text,
            Font = font,
            ForeColor = color,
            BackColor = Color.Transparent,
            TextAlign = alignment,
            UseCompatibleTextRendering = true
        };
    }

    /// <summary>
    /// Builds a flat 46×44 button at x = left; hovering swaps its text colour to white and leaving
    /// restores the muted colour.
    /// </summary>
    private static Button MakeWindowButton(string text, int left)
    {
        var button = new Button {
            Text = text,
            Font = SetupFonts.Create(10.0F),
            Bounds = new Rectangle(left, 0, 46, 44),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.Transparent,
            ForeColor = TextMuted,
            TabStop = false
        };
        button.FlatAppearance.BorderSize = 0;
        button.FlatAppearance.MouseOverBackColor = CardSurface;
        button.FlatAppearance.MouseDownBackColor = Color.FromArgb(38, 38, 42);
        button.MouseEnter += (_, _) => button.ForeColor = Color.White;
        button.MouseLeave += (_, _) => button.ForeColor = TextMuted;
        return button;
    }

    /// <summary>
    /// Radius 21 is half of the 42-pixel height given to the install and cancel buttons, which
    /// gives them fully rounded ends.
    /// </summary>
    private static void ConfigureActionButton(ApplePillButton button, string text, bool primary)
    {
        button.Text = text;
        button.Font = SetupFonts.Create(9.5F, FontStyle.Bold);
        button.IsPrimary = primary;
        button.CornerRadius = 21;
    }

    private static Image? LoadEmbeddedLogo()
    {
        try
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvvaRiaLogo.png");
            if (stream is null)
            {
                return null;
            }
            // Image.FromStream needs its stream for the image's whole life; copying into a new
            // Bitmap lets both the stream and the source image be disposed here.
            using var source = Image.FromStream(stream);
            return new Bitmap(source);
        }
        catch
        {
            return null;
        }
    }

    internal static void Install()
    {
        // The Local\ prefix limits the mutex to the current session.
        using var mutex = new Mutex(false, "Local\\ObraVo");
        var hasLock = false;
        try
        {
            // WaitOne(0) tries without waiting. An abandoned mutex, whose holder ended without
            // releasing it, still passes ownership to this thread, so it counts as acquired.
            try { hasLock = mutex.WaitOne(0); }
            catch (AbandonedMutexException) { hasLock = true; }
            if (!hasLock)
            {
                throw new InvalidOperationException("یک نصب دیگر EvvaRia در حال اجرا است.");
            }
            InstallCore();
        }
        finally
        {
            // ReleaseMutex must run on the acquiring thread and only when it is owned; both hold
            // because Install runs synchronously and checks hasLock.
            if (hasLock)
            {
                mutex.ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// Checks the embedded payload for the running architecture without touching any install: the
    /// payload is extracted to a unique temp folder, validated and then deleted.
    /// </summary>
    internal static void ValidatePayload()
    {
        ValidatePayload(RuntimePayload.CurrentArchitecture);
    }

    private static void ValidatePayload(string architecture)
    {
        var staging = Path.Combine(Path.GetTempPath(), "ObraVoValidate-" + Guid.NewGuid().ToString("N"));
        try
        {
            ExtractPayload(staging, architecture);
            ValidateInstalledApplication(Path.Combine(staging, "EvvaRia.exe"), architecture);
        }
        finally
        {
            // The temp folder is removed in finally, so a failed validation does not leave it
            // behind.
            if (Directory.Exists(staging)) Program.DeleteDirectoryWithRetry(staging);
        }
    }

    private static void InstallCore()
    {
        // The existing install location; it serves as the rollback folder unless the new target is
        // that same folder.
        var rollback = Product.InstalledDirectory;
        var target = InstallPathPolicy.Normalize(
            Product.InstallDirectory,
            Product.DataDirectory);
        // Rejects the target on its current contents before anything is extracted.
        InstallPathPolicy.ValidateContents(target);
        InstallPathPolicy.RequireSeparateDirectories(target, rollback);
        InstallPathPolicy.RequireSeparateDirectories(target, Product.LegacyInstallDirectory);
        // Example: reinstalling into the existing folder makes target equal rollback, so the
        // legacy folder takes the rollback role; a different target keeps the existing install as
        // rollback.
        var legacyRollback = string.Equals(target, rollback, StringComparison.OrdinalIgnoreCase) ? Product.LegacyInstallDirectory : rollback;

        // Built from the target path plus a fresh GUID, so the staging folder sits beside the
        // target and is never a leftover from an earlier run.
        var staging = Product.InstallDirectory + ".staging-" + Guid.NewGuid().ToString("N");
        string appPath;
        try
        {
            ExtractPayload(staging);
            appPath = Path.Combine(staging, "EvvaRia.exe");
            ValidateInstalledApplication(appPath);
            // Copies the running setup executable into the payload as Uninstall.exe, the file that
            // the registry UninstallString points to.
            File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(staging, "Uninstall.exe"), true);
            // The browser is stopped only after the payload has been extracted and checked, so a
            // broken payload leaves it running.
            Program.StopBrowser();
            // Re-read destination contents immediately after the process has
            // exited so files created after the first scan cannot be silently
            // deleted by directory replacement.
            InstallPathPolicy.ValidateContents(target);
            InstallPathPolicy.Normalize(
                legacyRollback,
                Product.DataDirectory);
            InstallPathPolicy.ValidateContents(legacyRollback);
            // Activate receives the staging, target and rollback folders plus three callbacks: a
            // check of the executable at the target, the retrying directory delete, and a callback
            // that does nothing.
            InstallTransaction.Activate(
                staging,
                Product.InstallDirectory,
                legacyRollback,
                () => ValidateInstalledApplication(Path.Combine(Product.InstallDirectory, "EvvaRia.exe")),
                Program.DeleteDirectoryWithRetry,
                static (_, _) => { });
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot replace the install's own result or
            // exception.
            try { if (Directory.Exists(staging)) Program.DeleteDirectoryWithRetry(staging); }
            catch (Exception) { }
        }
        // Shortcuts and the uninstall entry are written only if Activate returned without
        // throwing; an exception above skips them and reaches InstallClick.
        var installedAppPath = Path.Combine(Product.InstallDirectory, "EvvaRia.exe");
        CreateShortcuts(installedAppPath);
        RegisterUninstall(installedAppPath);
    }

    private static void ExtractPayload(string targetDirectory, string? architecture = null)
    {
        Directory.CreateDirectory(targetDirectory);
        // With no architecture given, the payload for the running process's architecture is
        // chosen.
        var resourceName = RuntimePayload.ResourceName(architecture ?? RuntimePayload.CurrentArchitecture);
        using var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        if (resource is null)
        {
            throw new InvalidOperationException("بستهٔ داخلی EvvaRia در دسترس نیست.");
        }
        using var archive = new ZipArchive(resource, ZipArchiveMode.Read);
        foreach (var item in archive.Entries)
        {
            var destination = Path.GetFullPath(Path.Combine(targetDirectory, item.FullName));
            // The trailing separator stops a sibling such as C:\stage2 from passing as a prefix of
            // C:\stage.
            var root = Path.GetFullPath(targetDirectory) + Path.DirectorySeparatorChar;
            // Entries whose resolved path leaves the target are refused; for example ..\x.dll
            // resolves above the folder and aborts the whole extraction.
            if (!destination.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Unsafe payload path.");
            }
            // A zip entry with an empty Name is a directory entry, so only the folder is created.
            if (string.IsNullOrEmpty(item.Name))
            {
                Directory.CreateDirectory(destination);
                continue;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            // Overwrite is on, so re-extracting into a folder that already holds files replaces
            // them.
            item.ExtractToFile(destination, true);
        }
    }

    // Ensure the installed file is a valid EvvaRia executable of the expected version.
    private static void ValidateInstalledApplication(string appPath, string? architecture = null)
    {
        if (!File.Exists(appPath))
        {
            throw new FileNotFoundException("فایل اجرایی EvvaRia نصب نشد.", appPath);
        }

        // The architecture check runs before the version check, so a wrong-architecture payload
        // fails first.
        RuntimePayload.ValidateArchitecture(appPath, architecture ?? RuntimePayload.CurrentArchitecture);

        var version = FileVersionInfo.GetVersionInfo(appPath);
        if (string.IsNullOrWhiteSpace(version.FileVersion) ||
            (!version.FileVersion.Equals(Product.Version, StringComparison.OrdinalIgnoreCase) &&
             !version.FileVersion.StartsWith(Product.Version + ".", StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidDataException("نسخهٔ فایل اجرایی EvvaRia با بستهٔ نصب هم‌خوان نیست.");
        }
    }

    // Shortcut creation via WScript COM object
    private static void CreateShortcuts(string appPath)
    {
        // When WScript.Shell is not registered, or ProgID activation is not supported at all (Mono
        // throws NotImplementedException rather than returning null), shortcuts are skipped and the
        // install still counts as successful.
        Type? shellType = null;
        try { shellType = Type.GetTypeFromProgID("WScript.Shell"); } catch (NotImplementedException) { }
        if (shellType is null) return;
        dynamic shell = Activator.CreateInstance(shellType)!;
        // One shortcut per path from Program.ShortcutPaths; each parent folder is created first so
        // Save has a place to write.
        foreach (var path in Program.ShortcutPaths())
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            dynamic shortcut = shell.CreateShortcut(path);
            shortcut.TargetPath = appPath;
            shortcut.WorkingDirectory = Product.InstallDirectory;
            shortcut.Description = "EvvaRia";
            // The ,0 suffix picks the first icon inside the executable.
            shortcut.IconLocation = appPath + ",0";
            shortcut.Save();
        }
    }

    // Registry uninstall entry
    private static void RegisterUninstall(string appPath)
    {
        // Writes under the current user's hive, so the entry is per-user; CreateSubKey opens an
        // existing key as well, so a reinstall overwrites the same values.
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Product.UninstallKey)!;
        key.SetValue("DisplayName", "EvvaRia");
        key.SetValue("DisplayVersion", Product.Version);
        key.SetValue("Publisher", "EvvaRia");
        key.SetValue("DisplayIcon", appPath);
        key.SetValue("InstallLocation", Product.InstallDirectory);
        // The path is quoted so folders containing spaces still parse, and --uninstall is passed
        // to the copied setup executable.
        key.SetValue("UninstallString", "\"" + Path.Combine(Product.InstallDirectory, "Uninstall.exe") + "\" --uninstall");
        // NoModify and NoRepair set to 1 make Windows offer only removal for this entry in its
        // installed-programs list.
        key.SetValue("NoModify", 1, Microsoft.Win32.RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, Microsoft.Win32.RegistryValueKind.DWord);
    }
}
