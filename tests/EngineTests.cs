/*
 * Tests the plugin installer's Engine against throwaway simulator folders: each test builds one or
 * more simulator roots and zip packages under a per-test temp folder, then checks what Install,
 * Uninstall, Discover and Compatible leave on disk or return. The last test runs the built
 * Program.exe under mono to render its window to a PNG.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace WelraVia.Tests {
 // Each test works on fresh simulator folders made from the stand-in simulator's output (X-Plane.exe beside the tests).
 public class EngineTests : IDisposable {
    /// <summary>
    /// A fresh GUID keeps every test instance in its own folder, since xUnit creates one instance
    /// per test and calls Dispose after it.
    /// </summary>
    readonly string temp = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The folder must exist at this point or the delete throws; each test creates it, directly or
    /// through Simulator.
    /// </summary>
    public void Dispose() { Directory.Delete(temp, true); }
    /// <summary>
    /// A valid root is the executable plus an empty Resources/plugins folder.
    /// </summary>
    string Simulator(string name = "sim") {
        string root = Path.Combine(temp, name);
        Directory.CreateDirectory(Path.Combine(root, "Resources", "plugins"));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "X-Plane.exe"), Path.Combine(root, "X-Plane.exe"));
        return root;
    }
    static string Plugin(string root, params string[] parts) { return Path.Combine(new[] { root, "Resources", "plugins", "FlightCommand" }.Concat(parts).ToArray()); }
    static void Write(string path, string text) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, text); }
    /// <summary>
    /// Entries alternate entry name and text, so the count must be even; a lone name would index
    /// past the end.
    /// </summary>
    string Zip(params string[] entries) {
        string zip = Path.Combine(temp, Guid.NewGuid().ToString("N") + ".zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            for (int i = 0; i < entries.Length; i += 2) using (var w = new StreamWriter(archive.CreateEntry(entries[i]).Open())) w.Write(entries[i + 1]);
        return zip;
    }

    [Fact]
    public void InstallsTheEmbeddedPayload() {
        // An empty return here, against a backup path in the upgrade test, is what a clean install
        // of the shipped package is expected to give.
        string root = Simulator(), zip = Path.Combine(temp, "payload.zip");
        using (var payload = typeof(Engine).Assembly.GetManifestResourceStream("payload.zip")) using (var output = File.Create(zip)) payload.CopyTo(output);
        Assert.Equal("", Engine.Install(root, zip, false, false));
        Assert.True(File.Exists(Plugin(root, "win_x64", "FlightCommand.xpl")));
    }

    [Fact]
    public void UpgradeKeepsConfigReplacesBinaryAndBacksUpTheOldPlugin() {
        string root = Simulator();
        Write(Plugin(root, "win_x64", "FlightCommand.xpl"), "old"); Write(Plugin(root, "settings.cfg"), "mine");
        // The package's settings.cfg must not overwrite the user's copy, while the binary is
        // replaced and the old one is kept under the returned backup folder.
        string backup = Engine.Install(root, Zip("FlightCommand/win_x64/FlightCommand.xpl", "new", "FlightCommand/settings.cfg", "default"));
        Assert.Equal("new", File.ReadAllText(Plugin(root, "win_x64", "FlightCommand.xpl")));
        Assert.Equal("mine", File.ReadAllText(Plugin(root, "settings.cfg")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "win_x64", "FlightCommand.xpl")));
    }

    [Fact]
    public void FailedInstallsLeaveTheOldPluginInPlace() {
        // The foreign root's plugin folder holds only notes.txt and no binary, so installing over
        // it must throw and leave it untouched.
        string foreign = Simulator("foreign"), root = Simulator(), plugins = Path.Combine(root, "Resources", "plugins");
        Write(Plugin(foreign, "notes.txt"), "foreign");
        string good = Zip("FlightCommand/win_x64/FlightCommand.xpl", "new");
        Assert.Throws<IOException>(() => Engine.Install(foreign, good));
        Assert.Equal(new[] { "notes.txt" }, Directory.GetFileSystemEntries(Plugin(foreign)).Select(Path.GetFileName));
        Write(Plugin(root, "win_x64", "FlightCommand.xpl"), "old");
        // The entry FlightCommand/../../x.dll would resolve to Resources/x.dll, outside the plugin
        // folder, so the whole package is refused before anything is written.
        Assert.Equal("Unsafe package path.", Assert.Throws<IOException>(() => Engine.Install(root, Zip("FlightCommand/win_x64/FlightCommand.xpl", "new", "FlightCommand/../../x.dll", "x"))).Message);
        Assert.False(File.Exists(Path.Combine(root, "Resources", "x.dll")));
        // Passing true makes the commit fail on purpose; afterwards the old binary must remain and
        // no extra folder may stay beside FlightCommand.
        Assert.Equal("Simulated commit failure", Assert.Throws<IOException>(() => Engine.Install(root, good, true)).Message);
        Assert.Equal("old", File.ReadAllText(Plugin(root, "win_x64", "FlightCommand.xpl")));
        Assert.Equal(new[] { "FlightCommand" }, Directory.GetDirectories(plugins).Select(Path.GetFileName));
    }

    [Fact]
    public void UninstallMovesThePluginIntoARemovedBackupOnce() {
        string root = Simulator();
        Write(Plugin(root, "win_x64", "FlightCommand.xpl"), "old");
        string removed = Engine.Uninstall(root);
        Assert.StartsWith("removed-", Path.GetFileName(Path.GetDirectoryName(removed)));
        Assert.Equal("old", File.ReadAllText(Path.Combine(removed, "win_x64", "FlightCommand.xpl")));
        Assert.False(Directory.Exists(Plugin(root)));
        // With the plugin already gone, a second uninstall returns an empty string instead of a
        // backup path.
        Assert.Equal("", Engine.Uninstall(root));
    }

    [Fact]
    public void DiscoverListsEachValidFolderOnceSorted() {
        string b = Simulator("b"), a = Simulator("a");
        // Trace: b, temp/./a, a and a missing folder yield a then b, because the dotted path is
        // the same folder as a and the missing one has no simulator.
        Assert.Equal(new[] { a, b }, Engine.Discover(new[] { b, Path.Combine(temp, ".", "a"), a, Path.Combine(temp, "missing") }));
    }

    [Fact]
    public void CompatibleAcceptsTheStandInAndRefusesANonExecutable() {
        string root = Simulator();
        Engine.Compatible(root);
        File.WriteAllText(Path.Combine(root, "X-Plane.exe"), "not a program");
        Assert.Equal("X-Plane.exe is not a Windows executable.", Assert.Throws<IOException>(() => Engine.Compatible(root)).Message);
    }

    [Fact]
    public void RenderPreviewWritesTheWindowAsPng() {
        // CreateDirectory is needed because no Simulator call made the temp folder, which both the
        // PNG and Dispose require.
        string png = Path.Combine(Directory.CreateDirectory(temp).FullName, "preview.png");
        using (var run = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe") + "\" --render-preview \"" + png + "\"") { UseShellExecute = false })) {
            run.WaitForExit();
            Assert.Equal(0, run.ExitCode);
        }
        using (var image = Image.FromFile(png)) Assert.Equal(new Size(900, 620), image.Size);
    }
 }
}
