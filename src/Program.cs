/*
 * Installs, replaces and removes a plugin folder inside a chosen simulator installation, behind a
 * fixed-size Windows Forms window. The static Engine finds candidate installations and checks the
 * executable and runtime. To install, it builds a staging folder next to the plugin folder, moves
 * any old folder to a timestamped backup, then moves the staged copy into place. Uninstall moves
 * the folder into the same backup tree rather than deleting it. The Setup form fills its list from
 * Discover, writes an embedded zip to a temp file for Install, and reports outcomes in a status
 * label; Main can instead render the form to a PNG.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WelraVia {
 /// <summary>
 /// Holds no state: every method takes the installation root and checks it again. Install runs
 /// Valid and, unless ignoreRunning is set, Compatible before changing anything.
 /// </summary>
 public static class Engine {
    /// <summary>
    /// Moves the plugin folder into a removed-&lt;timestamp&gt;-&lt;six hex characters&gt; folder
    /// under the backup directory and returns that path. It returns an empty string when no plugin
    /// folder exists, which the form reports as already absent. Every refusal is an IOException
    /// thrown before anything moves.
    /// </summary>
    public static string Uninstall(string root) {
        if (!Valid(root)) throw new IOException("Choose a valid X-Plane folder.");
        // Any running process whose name starts with the simulator's name, compared
        // case-insensitively, blocks removal, so the folder is not moved while the simulator may
        // have the plugin loaded.
        if (Process.GetProcesses().Any(p => p.ProcessName.StartsWith("X-Plane", StringComparison.OrdinalIgnoreCase))) throw new IOException("Close X-Plane before removing the plugin.");
        // Normalizing here makes the backup path absolute and lets the checks below see the same
        // path that is later moved.
        root = Path.GetFullPath(root);
        string target = Path.Combine(root, "Resources", "plugins", "FlightCommand");
        if (!Directory.Exists(target)) return "";
        var probe = new DirectoryInfo(target);
        // Walks from the plugin folder up to the drive root and refuses if any level is a reparse
        // point, such as a junction or symbolic link, so the move does not follow a link
        // elsewhere.
        for (; probe != null; probe = probe.Parent) if ((probe.Attributes & FileAttributes.ReparsePoint) != 0) throw new IOException("Linked paths are unsupported.");
        // A folder without win_x64\FlightCommand.xpl is not treated as this plugin and stays where
        // it is.
        if (!File.Exists(Path.Combine(target, "win_x64", "FlightCommand.xpl"))) throw new IOException("Unrecognized FlightCommand folder; nothing changed.");
        // The random suffix keeps two removals made within the same second from sharing a folder
        // name.
        string removed = Path.Combine(root, ".pelnetia-plugin-backups", "removed-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6), "FlightCommand");
        // This checks each fixed path for a link just before the move.
        foreach (var p in new[] { target, Path.Combine(root, "Resources", "plugins"), Path.Combine(root, "Resources"), root, Path.Combine(root, ".pelnetia-plugin-backups") })
            if (Directory.Exists(p) && (File.GetAttributes(p) & FileAttributes.ReparsePoint) != 0) throw new IOException("Linked paths are unsupported.");
        // Only the parent is created, because Directory.Move requires that the destination itself
        // does not yet exist.
        Directory.CreateDirectory(Path.GetDirectoryName(removed));
        Directory.Move(target, removed);
        return removed;
    }

    /// <summary>
    /// Throws an IOException naming the first failed requirement and returns normally when all of
    /// them pass. The requirements are 64-bit Windows on an x64 processor, a 64-bit executable, a
    /// 12.x version of at least 12.3.0, and an installed C++ runtime at or above the stated
    /// minimum.
    /// </summary>
    public static void Compatible(string root) {
        // PROCESSOR_ARCHITEW6432 is set only when a 32-bit process runs on 64-bit Windows, so
        // preferring it reports the native processor. An ARM64 machine therefore fails here even
        // though the operating system is 64-bit.
        if (!Environment.Is64BitOperatingSystem || (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE")) != "AMD64") throw new IOException("Windows x64 on an Intel/AMD PC is required.");
        string xp = Path.Combine(root, "X-Plane.exe");
        using (var stream = File.OpenRead(xp)) using (var reader = new BinaryReader(stream)) {
            // Reads the DOS header signature; a file shorter than 64 bytes cannot hold the full
            // DOS header, which includes the offset read next.
            if (stream.Length < 64 || reader.ReadUInt16() != 0x5A4D) throw new IOException("X-Plane.exe is not a Windows executable.");
            // The 32-bit value at 0x3C is the file offset of the PE header.
            stream.Position = 0x3C; int offset = reader.ReadInt32();
            // The six bytes needed are the 4-byte PE signature and the 2-byte machine field that
            // follows it; a negative offset is also rejected.
            if (offset < 0 || offset + 6 > stream.Length) throw new IOException("Invalid X-Plane executable.");
            stream.Position = offset;
            // 0x8664 is the machine type for x64 images, so a 32-bit build stops here.
            if (reader.ReadUInt32() != 0x00004550 || reader.ReadUInt16() != 0x8664) throw new IOException("X-Plane must be the Windows x64 edition.");
        }
        // A missing product version becomes an empty string, which fails the match below and
        // appears as an empty Detected value.
        string productVersion = FileVersionInfo.GetVersionInfo(xp).ProductVersion ?? "";
        var match = Regex.Match(productVersion, @"^(\d+)\.(\d+)\.(\d+)");
        Version version;
        // Only the leading three numeric parts are compared, so 12.3.1-r2 parses as 12.3.1 and
        // passes. 12.2.9 fails the minimum, and 13.0.0 fails the major-version check.
        if (!match.Success || !Version.TryParse(match.Value, out version) || version.Major != 12 || version < new Version(12, 3, 0))
            throw new IOException("Requires X-Plane 12.3.0 or newer in the 12 series. Detected: " + productVersion);
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64")) {
            Version runtime;
            // The key must exist, report Installed as 1, and hold a version that parses once a
            // leading v is dropped. A missing Version value converts to an empty string, fails
            // TryParse and throws.
            if (key == null || Convert.ToInt32(key.GetValue("Installed", 0)) != 1 || !Version.TryParse(Convert.ToString(key.GetValue("Version")).TrimStart('v'), out runtime) || runtime < new Version(14,44,35211))
                throw new IOException("Microsoft Visual C++ v14 x64 runtime 14.44.35211 or newer is required. Download it from https://aka.ms/vc14/vc_redist.x64.exe, install it, then run setup again.");
        }
    }
    /// <summary>
    /// A folder counts as an installation when it holds the named executable and Resources\plugins;
    /// null or blank input returns false before the file system is touched.
    /// </summary>
    public static bool Valid(string p) { return !string.IsNullOrWhiteSpace(p) && File.Exists(Path.Combine(p, "X-Plane.exe")) && Directory.Exists(Path.Combine(p, "Resources", "plugins")); }
    /// <summary>
    /// Returns sorted, de-duplicated full paths of valid installations. When additional is given,
    /// only those candidates are checked and the fixed locations are skipped. Otherwise it probes
    /// environment variables, install-list files, common folder names, uninstall registry entries
    /// and game-library folders.
    /// </summary>
    public static List<string> Discover(IEnumerable<string> additional = null) {
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Every candidate passes through this helper. Invalid ones are dropped and exceptions from
        // malformed paths are swallowed. Trailing backslashes are trimmed, so C:\Sim and C:\Sim\
        // count once in the case-insensitive set.
        Action<string> add = p => { try { if (Valid(p)) paths.Add(Path.GetFullPath(p).TrimEnd('\\')); } catch { } };
        if (additional != null) { foreach (var p in additional) add(p); return paths.OrderBy(p => p).ToList(); }
        add(Environment.GetEnvironmentVariable("XPLANE_HOME"));
        add(Environment.GetEnvironmentVariable("XPLANE_PATH"));
        foreach (var f in new[] { "x-plane_install_12.txt", "x-plane_install_11.txt" })
            foreach (var dir in new[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) })
                try { foreach (var line in File.ReadAllLines(Path.Combine(dir, f))) add(line.Trim()); } catch { }
        var roots = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) };
        // Fixed drive roots are included so that a top-level folder with one of the names below is
        // found on any local drive.
        foreach (var d in DriveInfo.GetDrives()) if (d.DriveType == DriveType.Fixed) roots.Add(d.RootDirectory.FullName);
        foreach (var r in roots) foreach (var name in new[] { "X-Plane 12", "XPlane 12", "X-Plane" }) add(Path.Combine(r, name));
        foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            foreach (var k in new[] { @"Software\Microsoft\Windows\CurrentVersion\Uninstall", @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" }) {
                // Any uninstall entry whose display name contains the simulator's name contributes
                // its InstallLocation. An entry without one converts to an empty string, which
                // Valid rejects.
                try { using (var root = hive.OpenSubKey(k)) if (root != null) foreach (var name in root.GetSubKeyNames()) { using (var app = root.OpenSubKey(name)) if (Convert.ToString(app.GetValue("DisplayName")).IndexOf("X-Plane", StringComparison.OrdinalIgnoreCase) >= 0) add(Convert.ToString(app.GetValue("InstallLocation"))); } } catch { }
            }
        var steam = new List<string>();
        // A library path read from the current user's registry, plus a default under Program Files
        // (x86), seeds the library search.
        try { using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam")) if (k != null) steam.Add(Convert.ToString(k.GetValue("SteamPath"))); } catch { }
        steam.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam"));
        // Iterating a copy lets matches be appended to the same list, and each quoted path value
        // has its doubled backslashes unescaped. Newly found libraries are not read again, so the
        // search goes one level deep.
        foreach (string root in steam.ToArray()) try { foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(root,"steamapps","libraryfolders.vdf")), "\"path\"\\s+\"([^\"]+)\"")) steam.Add(m.Groups[1].Value.Replace("\\\\","\\")); } catch { }
        // Each collected library root is probed for the same fixed game subfolder.
        foreach (var s in steam) add(Path.Combine(s, "steamapps", "common", "X-Plane 12"));
        return paths.OrderBy(p => p).ToList();
    }
    /// <summary>
    /// Installs the zip's FlightCommand/ tree and returns the backup path of the replaced folder,
    /// or an empty string for a fresh install. simulateFailure throws after the old folder has been
    /// moved aside, which exercises the rollback. ignoreRunning skips both Compatible and the
    /// running-process check.
    /// </summary>
    public static string Install(string root, string zipPath, bool simulateFailure = false, bool ignoreRunning = false) {
        if (!Valid(root)) throw new InvalidOperationException("Choose the X-Plane folder containing X-Plane.exe and Resources\\plugins.");
        if (!ignoreRunning) Compatible(root);
        if (!ignoreRunning && Process.GetProcesses().Any(p => p.ProcessName.StartsWith("X-Plane", StringComparison.OrdinalIgnoreCase))) throw new InvalidOperationException("Close X-Plane before installing, then try again.");
        root = Path.GetFullPath(root);
        string plugins = Path.Combine(root, "Resources", "plugins");
        string backupRoot = Path.Combine(root, ".pelnetia-plugin-backups");
        // Only the backup folder itself is checked here; Uninstall checks it again just before its
        // own move.
        if (Directory.Exists(backupRoot) && (File.GetAttributes(backupRoot) & FileAttributes.ReparsePoint) != 0) throw new IOException("The backup folder is linked. Installation stopped safely.");
        var di = new DirectoryInfo(plugins);
        // Same ancestor walk as in Uninstall, starting from the plugin directory.
        for (; di != null; di = di.Parent) if ((di.Attributes & FileAttributes.ReparsePoint) != 0) throw new IOException("For safety, select an X-Plane installation without linked parent folders.");
        // The stage sits beside the target so the final Directory.Move stays on one volume. Its
        // random 12-character name keeps it apart from any leftover stage.
        string target = Path.Combine(plugins, "FlightCommand"), stage = Path.Combine(plugins, ".QF-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        string backup = Path.Combine(root, ".pelnetia-plugin-backups", DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6), "FlightCommand");
        if (Directory.Exists(target) && !File.Exists(Path.Combine(target, "win_x64", "FlightCommand.xpl"))) throw new IOException("The FlightCommand folder contains no recognized plugin and has been left untouched.");
        // An older plugin folder under another name blocks the install instead of being moved.
        if (Directory.Exists(Path.Combine(plugins, "AviateTelemetry"))) throw new IOException("A legacy AviateTelemetry plugin is installed. Move it out of Resources\\plugins before installing to avoid loading both plugins.");
        if (Directory.Exists(target) && (File.GetAttributes(target) & FileAttributes.ReparsePoint) != 0) throw new IOException("FlightCommand is a linked folder. Choose a regular installation folder.");
        // movedOld records that the old folder now sits at backup and must be moved back on
        // failure. committed keeps the finally block from deleting the stage once it has become
        // the target.
        bool movedOld = false, committed = false;
        try {
            Directory.CreateDirectory(stage);
            // Copying the current folder first means settings and any files the package leaves out
            // survive into the new copy.
            if (Directory.Exists(target)) CopyTree(target, stage);
            using (var archive = ZipFile.OpenRead(zipPath)) {
                // Keeps only file entries under FlightCommand/; directory entries have an empty
                // Name and are dropped, as is anything outside that prefix.
                var entries = archive.Entries.Where(e => e.FullName.Replace('\\', '/').StartsWith("FlightCommand/", StringComparison.OrdinalIgnoreCase) && e.Name.Length > 0).ToArray();
                if (!entries.Any(e => e.FullName.Replace('\\','/').Equals("FlightCommand/win_x64/FlightCommand.xpl", StringComparison.OrdinalIgnoreCase))) throw new IOException("The package is missing the Windows FlightCommand plugin.");
                foreach (ZipArchiveEntry entry in entries) {
                    // Strips the prefix, so FlightCommand/win_x64/FlightCommand.xpl becomes
                    // win_x64/FlightCommand.xpl.
                    string rel = entry.FullName.Replace('\\', '/').Substring("FlightCommand/".Length);
                    string destination = Path.GetFullPath(Path.Combine(stage, rel.Replace('/', Path.DirectorySeparatorChar)));
                    // Rejects entries that resolve outside the stage: FlightCommand/../x.dll
                    // yields ../x.dll, resolves into the plugin directory and throws. Adding the
                    // separator also rejects a sibling folder whose name merely starts with the
                    // stage name.
                    if (!destination.StartsWith(stage + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new IOException("Unsafe package path.");
                    // Only binaries are replaced; any other file already copied from the old
                    // folder keeps its existing content.
                    bool overwrite = rel.EndsWith(".xpl", StringComparison.OrdinalIgnoreCase) || rel.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
                    if (File.Exists(destination) && !overwrite) continue; // preserve existing config/data
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.ExtractToFile(destination, true);
                    // Each extracted binary is re-read and its SHA-256 is compared with a fresh
                    // read of the zip entry, so a truncated or altered write stops the install.
                    if (overwrite) using (var s1 = entry.Open()) using (var s2 = File.OpenRead(destination)) using (var h1 = SHA256.Create()) using (var h2 = SHA256.Create()) if (!h1.ComputeHash(s1).SequenceEqual(h2.ComputeHash(s2))) throw new IOException("Payload integrity verification failed.");
                }
            }
            // A last check on disk, made before anything outside the stage changes.
            if (!File.Exists(Path.Combine(stage, "win_x64", "FlightCommand.xpl"))) throw new IOException("Staging verification failed.");
            // Until this point only the stage has changed; from here on the old folder is moved
            // aside, and a failure must restore it.
            if (Directory.Exists(target)) { Directory.CreateDirectory(Path.GetDirectoryName(backup)); Directory.Move(target, backup); movedOld = true; }
            if (simulateFailure) throw new IOException("Simulated commit failure");
            Directory.Move(stage, target); committed = true;
            return movedOld ? backup : "";
        } catch {
            // The old folder is restored only while the target slot is still empty, which puts the
            // previous plugin back after a failed final move. The exception is then rethrown
            // unchanged.
            if (movedOld && !Directory.Exists(target)) Directory.Move(backup, target);
            throw;
        } finally { if (!committed && Directory.Exists(stage)) Directory.Delete(stage, true); }
    }
    /// <summary>
    /// Recursively copies files and subfolders, overwriting same-named files, and throws on the
    /// first linked file or folder. Files copied before that point stay in the stage, which
    /// Install's finally deletes.
    /// </summary>
    private static void CopyTree(string from, string to) {
        foreach (var f in Directory.GetFiles(from)) {
            if ((File.GetAttributes(f) & FileAttributes.ReparsePoint) != 0) throw new IOException("Linked plugin files are unsupported.");
            File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
        }
        foreach (var d in Directory.GetDirectories(from)) {
            if ((File.GetAttributes(d) & FileAttributes.ReparsePoint) != 0) throw new IOException("Linked plugin folders are unsupported.");
            string t = Path.Combine(to, Path.GetFileName(d));
            Directory.CreateDirectory(t);
            CopyTree(d, t);
        }
    }
 }
 /// <summary>
 /// Single window driving Engine: the combo box holds candidate roots, and the Install and
 /// Uninstall handlers read its selection and write results to the status label.
 /// </summary>
 class Setup : Form {
    [DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr h,int a,ref int v,int size);
    /// <summary>
    /// install is kept as a field so the handler can disable and relabel it.
    /// </summary>
    ComboBox locations=new ComboBox(); Label status=new Label(); Button install; Color teal=Color.FromArgb(0,185,189);
    public Setup(){
        // Setting minimum and maximum to the current outer size, together with the fixed border,
        // prevents resizing.
        Text="PelneTia • X-Plane Setup"; ClientSize=new Size(900,620); MinimumSize=MaximumSize=Size; FormBorderStyle=FormBorderStyle.FixedSingle; MaximizeBox=false; StartPosition=FormStartPosition.CenterScreen;
        BackColor=Color.FromArgb(8,24,37); ForeColor=Color.White; Font=new Font("Segoe UI",10);
        var sidebarStream=Assembly.GetExecutingAssembly().GetManifestResourceStream("sidebar.png");
        // Embedded images are optional; when the sidebar image is present, the logo and the
        // fallback text below are not added.
        if(sidebarStream!=null) Controls.Add(new PictureBox{Image=Image.FromStream(sidebarStream),SizeMode=PictureBoxSizeMode.StretchImage,Bounds=new Rectangle(0,0,285,620)});
        var logoStream=Assembly.GetExecutingAssembly().GetManifestResourceStream("brand.png");
        if(sidebarStream==null && logoStream!=null)Controls.Add(new PictureBox{Image=Image.FromStream(logoStream),SizeMode=PictureBoxSizeMode.Zoom,Bounds=new Rectangle(30,38,220,100),BackColor=Color.Transparent});
        if(sidebarStream==null){LabelAt("YOUR FLIGHT.\nCONNECTED.",32,210,240,100,24,true); LabelAt("PelneTia for X-Plane\nWindows x64",34,332,230,60,11,false);}
        LabelAt("Connect X-Plane to PelneTia",320,48,545,70,25,true);
        LabelAt("Install the FlightCommand plugin in a few clicks.",322,132,540,35,11,false);
        LabelAt("X-PLANE INSTALLATION",322,207,530,25,10,true);
        // DropDownList blocks typing, so every entry comes from Discover or from a Browse choice
        // that passed Valid.
        locations.SetBounds(322,244,438,32); locations.DropDownStyle=ComboBoxStyle.DropDownList; locations.BackColor=Color.FromArgb(24,50,64); locations.ForeColor=Color.White; Controls.Add(locations);
        var browse=ButtonAt("Browse…",770,242,100,35); browse.Click+=(s,e)=>{using(var d=new FolderBrowserDialog{Description="Choose your X-Plane 12 folder (containing X-Plane.exe)"}){if(d.ShowDialog()==DialogResult.OK){if(!Engine.Valid(d.SelectedPath))MessageBox.Show(this,"This folder is missing X-Plane.exe or Resources\\plugins.","Choose X-Plane",MessageBoxButtons.OK,MessageBoxIcon.Information);else{locations.Items.Add(d.SelectedPath);locations.SelectedIndex=locations.Items.Count-1;status.Text="Ready to install in the selected X-Plane folder.";}}}};
        LabelAt("Requires X-Plane 12.3 or later • Windows 10 / 11 x64\nClose X-Plane before installing.\n\nYour configuration and custom files are preserved.\nBackups are saved in X-Plane\\.pelnetia-plugin-backups.",322,300,540,115,11,false);
        status.SetBounds(322,440,540,65); status.ForeColor=Color.FromArgb(117,229,214); Controls.Add(status);
        install=ButtonAt("Install PelneTia",322,530,230,48); install.BackColor=teal; install.ForeColor=Color.FromArgb(4,25,35); install.Font=new Font(Font,FontStyle.Bold); install.Click+=Install;
        var close=ButtonAt("Close",740,530,130,48); close.Click+=(s,e)=>Close();
        // After confirmation, an empty result shows the already-absent message and a path shows
        // the removed message; any exception's text goes straight to the status label.
        var uninstall=ButtonAt("Uninstall",570,530,150,48); uninstall.Click+=(s,e)=>{if(locations.SelectedItem==null){status.Text="Choose an X-Plane installation first.";return;} if(MessageBox.Show(this,"Remove FlightCommand from the selected installation? All files will be retained in a backup.","Uninstall PelneTia",MessageBoxButtons.OKCancel,MessageBoxIcon.Question)!=DialogResult.OK)return;try{var saved=Engine.Uninstall(Convert.ToString(locations.SelectedItem));status.Text=saved.Length==0?"FlightCommand is already absent.":"Plugin removed. All files retained in the backup folder.";}catch(Exception ex){status.Text=ex.Message;}};
        // Only a single result is preselected; with several, the user must choose one before
        // installing.
        var found=Engine.Discover(null); foreach(var f in found)locations.Items.Add(f); if(found.Count==1){locations.SelectedIndex=0;status.Text="X-Plane found. Ready to install.";} else status.Text=found.Count==0?"Select Browse to locate your X-Plane installation.":"Multiple installations found. Choose the one to use.";
    }
    /// <summary>
    /// Sets two window attributes through the desktop window manager once the handle exists;
    /// failures are ignored.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e){base.OnHandleCreated(e); try{int dark=1;DwmSetWindowAttribute(Handle,20,ref dark,4); int mica=2;DwmSetWindowAttribute(Handle,38,ref mica,4);}catch{}}
    /// <summary>
    /// Paints a diagonal gradient over the client area, a translucent panel from x = 290 across the
    /// right side, a divider line, and a frame around the installation-selection area between y =
    /// 190 and 420.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e){using(var g=new LinearGradientBrush(ClientRectangle,Color.FromArgb(7,26,39),Color.FromArgb(20,55,65),30f))e.Graphics.FillRectangle(g,ClientRectangle); using(var b=new SolidBrush(Color.FromArgb(95,4,20,33)))e.Graphics.FillRectangle(b,290,0,610,620); using(var p=new Pen(Color.FromArgb(65,117,229,214))){e.Graphics.DrawLine(p,290,30,290,590);e.Graphics.DrawRectangle(p,310,190,570,230);}}
    /// <summary>
    /// Labels are transparent so the painted background shows through them.
    /// </summary>
    void LabelAt(string text,int x,int y,int w,int h,int size,bool bold){Controls.Add(new Label{Text=text,Bounds=new Rectangle(x,y,w,h),Font=new Font("Segoe UI",size,bold?FontStyle.Bold:FontStyle.Regular),BackColor=Color.Transparent});}
    Button ButtonAt(string text,int x,int y,int w,int h){var b=new Button{Text=text,Bounds=new Rectangle(x,y,w,h),FlatStyle=FlatStyle.Flat,BackColor=Color.FromArgb(26,55,67),Cursor=Cursors.Hand}; b.FlatAppearance.BorderColor=Color.FromArgb(70,117,229,214);Controls.Add(b);return b;}
    /// <summary>
    /// Writes the embedded payload.zip to a uniquely named temp file and passes it to
    /// Engine.Install with both test flags off. The finally block deletes the temp file whether the
    /// install succeeds or not.
    /// </summary>
    void Install(object sender,EventArgs e){
        if(locations.SelectedItem==null){status.Text="Choose an X-Plane installation first.";return;}
        // The button stays disabled after success and is re-enabled only on failure, so the same
        // window cannot start a second install.
        install.Enabled=false; string temp=Path.Combine(Path.GetTempPath(),"PelneTia-"+Guid.NewGuid().ToString("N")+".zip");
        try{
            // The install runs on the UI thread and blocks painting, so Refresh shows the status
            // text before it starts.
            status.Text="Installing…"; Refresh();
            using(var payload=Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))using(var output=File.Create(temp))payload.CopyTo(output);
            string backup=Engine.Install(Convert.ToString(locations.SelectedItem),temp,false,false);
            status.Text="Installed successfully. Start X-Plane and connect PelneTia.";
            MessageBox.Show(this,"PelneTia is installed.\n\n"+(backup.Length>0?"Previous plugin backup:\n"+backup:"FlightCommand is ready in Resources\\plugins.")+"\n\nOpen PelneTia on your iPad and follow its connection instructions.","Installation complete",MessageBoxButtons.OK,MessageBoxIcon.Information);
            install.Text="Installed";
        }catch(Exception ex){status.Text="Installation did not complete. "+ex.Message;install.Enabled=true;MessageBox.Show(this,ex.Message+"\n\nYour existing plugin has been preserved. For protected folders, run this installer as administrator.","Installation stopped",MessageBoxButtons.OK,MessageBoxIcon.Warning);}
        finally{try{File.Delete(temp);}catch{}}
    }
    /// <summary>
    /// With --render-preview and an output path, builds the form without showing it, draws its
    /// client area into a PNG and returns 0; any other arguments start the normal window.
    /// </summary>
    [STAThread] public static int Main(string[] args){
        Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);
        if(args.Length==2 && args[0]=="--render-preview"){ using(var form=new Setup()){using(var bitmap=new Bitmap(form.ClientSize.Width,form.ClientSize.Height)){ form.CreateControl(); form.DrawToBitmap(bitmap,form.ClientRectangle); bitmap.Save(args[1],ImageFormat.Png); } }return 0;} Application.Run(new Setup());return 0;
    }
 }
}
