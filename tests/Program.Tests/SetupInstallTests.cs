/*
 * Runs the installer end to end against a local HTTP site. SiteTestBase writes a launcher.json
 * beside the test binaries that points at a fresh TestSite, and Publish fills that site with a
 * zip, the launcher bytes and the RemoteConfig JSON naming them. SetupInstallTests drive
 * SetupInstall.RunAsync and ResolveTarget, and ClientInstallServiceTests drive
 * ClientInstallService.InstallAsync. Progress goes into a Recorder and is checked after the await.
 * Disposal deletes the config file, shuts the site and removes the temp folder.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JaldaRo;
using WellaTia.Models;
using WellaTia.Services;

namespace Program.Tests;

/// <summary>
/// Collects every progress report in arrival order.
/// </summary>
internal sealed class Recorder<T> : IProgress<T>
{
    public List<T> Items { get; } = [];

    /// <summary>
    /// The lock on the list keeps reports raised from other threads from interleaving their Add
    /// calls.
    /// </summary>
    public void Report(T value) { lock (Items) Items.Add(value); }
}

/// <summary>The official site on 127.0.0.1, with launcher.json beside the test binaries pointing at it.</summary>
public abstract class SiteTestBase : IDisposable
{
    /// <summary>
    /// One fixed path is shared by all tests, so each constructor overwrites it and Dispose deletes
    /// it.
    /// </summary>
    private static readonly string LocalConfig = Path.Combine(AppContext.BaseDirectory, "launcher.json");
    private protected readonly TestSite Site = new();
    private protected readonly TempDir Dir = new();
    private protected static readonly byte[] LauncherBytes = Encoding.ASCII.GetBytes("MZ launcher");

    /// <summary>
    /// Root ends with a slash, so this URL matches the /api/launcher key that Publish serves.
    /// </summary>
    protected SiteTestBase() => PointConfigAt(Site.Root + "api/launcher");

    private protected static void PointConfigAt(string url) =>
        File.WriteAllText(LocalConfig, JsonSerializer.Serialize(new { configUrl = url }));

    private protected static byte[] Zip(params string[] names)
    {
        using var memory = new MemoryStream();
        // The archive is disposed before ToArray because ZipArchive writes its central directory
        // on disposal. Reading the stream earlier would give an incomplete zip.
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
            foreach (var name in names)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write("content of " + name);
        return memory.ToArray();
    }

    /// <summary>Serves the zip and the site JSON naming it; returns the installer entry.</summary>
    private protected ClientInstaller Publish(byte[] zip, bool launcherUrl = true, string? md5 = null)
    {
        Site.Files["/client.zip"] = zip;
        Site.Files["/launcher.exe"] = LauncherBytes;
        var installer = new ClientInstaller
        {
            Url = Site.Root + "client.zip", Size = zip.Length, Md5 = md5 ?? Convert.ToHexString(MD5.HashData(zip)),
        };
        Site.Files["/api/launcher"] = JsonSerializer.SerializeToUtf8Bytes(new RemoteConfig
        {
            ClientInstaller = installer, LauncherUrl = launcherUrl ? Site.Root + "launcher.exe" : null,
        }, JsonOptions.Default);
        return installer;
    }

    public void Dispose()
    {
        // Site.Dispose also releases any response held back under Stalled.
        File.Delete(LocalConfig);
        Site.Dispose();
        Dir.Dispose();
    }
}

public class SetupInstallTests : SiteTestBase
{
    /// <summary>
    /// Fixes the interface language so the English messages below can be compared exactly.
    /// </summary>
    private static readonly InstallerWindow English = new() { InterfaceLanguageCode = "en" };

    [Fact]
    public async Task RunAsync_installs_the_client_and_the_launcher()
    {
        Publish(Zip("Client.exe", "data/readme.txt"));
        var target = Path.Combine(Dir.Path, "Game");
        var progress = new Recorder<InstallationProgress>();

        await SetupInstall.RunAsync(English, target, progress);

        Assert.Equal("content of Client.exe", File.ReadAllText(Path.Combine(target, "Client.exe")));
        Assert.Equal("content of data/readme.txt", File.ReadAllText(Path.Combine(target, "data", "readme.txt")));
        Assert.Equal(LauncherBytes, File.ReadAllBytes(Path.Combine(target, SetupInstall.LauncherExe)));
        // The target holds exactly the two zip entries plus the launcher, so nothing else, such as
        // the receipt or the download, is left there.
        Assert.Equal(3, Directory.EnumerateFiles(target, "*", SearchOption.AllDirectories).Count());

        var percents = progress.Items.Select(p => p.Percent).ToList();
        // Comparing the list with its sorted copy proves the percentages never go down.
        Assert.Equal(percents.Order(), percents);
        Assert.Equal(100, percents[^1]);
        Assert.Equal("Reading installation info from the official site…", progress.Items[0].Message);
        Assert.Contains(progress.Items, p => p.Message.StartsWith("Downloading the full client"));
        Assert.Contains(progress.Items, p => p.Message == "Downloading the launcher…");
        Assert.Equal("Installation complete", progress.Items[^1].Message);
    }

    [Fact]
    public async Task RunAsync_reports_each_failure_in_the_window_language()
    {
        var target = Path.Combine(Dir.Path, "Game");
        var progress = new Recorder<InstallationProgress>();

        // Site JSON without a clientInstaller produces the not-yet-published message.
        Site.Files["/api/launcher"] = Encoding.UTF8.GetBytes("""{"news":[],"launcherUrl":null}""");
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => SetupInstall.RunAsync(English, target, progress));
        Assert.Equal("The full client package has not been published yet. Please try again later.", error.Message);

        // The zip holds only Client.exe and the site JSON has no launcher URL, so neither source
        // can supply the launcher.
        Publish(Zip("Client.exe"), launcherUrl: false);
        error = await Assert.ThrowsAsync<InvalidOperationException>(() => SetupInstall.RunAsync(English, target, progress));
        Assert.Equal("The package has no launcher and the site provides no launcher download.", error.Message);
        // The unfinished folder keeps its receipt, so a retry installs into it again, not into a subfolder.
        Assert.Equal(target, SetupInstall.ResolveTarget(target));

        // FreePort's port has nothing listening on it, so connecting fails, and the ja window
        // yields a Japanese message.
        PointConfigAt($"http://127.0.0.1:{TestSite.FreePort()}/api/launcher");
        error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            SetupInstall.RunAsync(new InstallerWindow { InterfaceLanguageCode = "ja" }, target, progress));
        Assert.StartsWith("公式サイトに接続できません。", error.Message);
    }

    [Fact]
    public void ResolveTarget_appends_the_subfolder_only_to_a_foreign_folder()
    {
        // Covers four cases in turn. A missing folder and an empty folder are used as given, a
        // folder with an unrelated file gets the fixed subfolder, and a folder holding the receipt
        // is used as given again.
        var missing = Path.Combine(Dir.Path, "new");
        Assert.Equal(missing, SetupInstall.ResolveTarget(missing));
        Directory.CreateDirectory(missing);
        Assert.Equal(missing, SetupInstall.ResolveTarget(missing));

        File.WriteAllText(Path.Combine(missing, "other-game.exe"), "");
        Assert.Equal(Path.Combine(missing, "神灵洛奇"), SetupInstall.ResolveTarget(missing));

        File.WriteAllText(Path.Combine(missing, ClientInstallService.ReceiptFile), "");
        Assert.Equal(missing, SetupInstall.ResolveTarget(missing));
    }
}

public class ClientInstallServiceTests : SiteTestBase
{
    [Fact]
    public async Task Phases_arrive_in_order()
    {
        var installer = Publish(Zip("Client.exe"));
        var progress = new Recorder<ClientInstallProgress>();

        await ClientInstallService.InstallAsync(installer, Dir.Path, progress);

        // Keeps an item only where its phase differs from the previous item's, so repeated reports
        // collapse and each phase appears once, in order.
        var phases = progress.Items.Select(p => p.Phase).Where((p, i) => i == 0 || p != progress.Items[i - 1].Phase);
        Assert.Equal(["download", "verify", "inspect", "extract", "install"], phases);
        var downloaded = progress.Items.Last(p => p.Phase == "download");
        // The last download report has received and total both equal to the published Size.
        Assert.Equal((installer.Size, installer.Size), (downloaded.BytesReceived, downloaded.BytesTotal));
    }

    [Fact]
    public async Task Wrong_md5_stops_before_unpacking()
    {
        // The md5 override no longer matches the served zip, so verification has to fail.
        var installer = Publish(Zip("Client.exe"), md5: "00000000000000000000000000000000");

        await Assert.ThrowsAsync<InvalidDataException>(() =>
            ClientInstallService.InstallAsync(installer, Dir.Path, new Recorder<ClientInstallProgress>()));

        Assert.False(File.Exists(Path.Combine(Dir.Path, "Client.exe")));
        // The receipt exists although nothing was unpacked, so it is written before verification.
        Assert.True(File.Exists(Path.Combine(Dir.Path, ClientInstallService.ReceiptFile)));
    }

    [Fact]
    public async Task A_stalled_download_fails_instead_of_hanging()
    {
        var installer = Publish(Zip("Client.exe"));
        Site.Stalled.Add("/client.zip");
        // StallTimeout is static, so it is saved here and restored in finally. Without that, later
        // tests would inherit the one-second timeout.
        var stall = ClientInstallService.StallTimeout;
        ClientInstallService.StallTimeout = TimeSpan.FromSeconds(1);
        try
        {
            var install = ClientInstallService.InstallAsync(installer, Dir.Path, new Recorder<ClientInstallProgress>());
            // The 20-second delay only keeps the test from hanging, and Assert.Same checks that
            // the install finished first.
            Assert.Same(install, await Task.WhenAny(install, Task.Delay(TimeSpan.FromSeconds(20))));
            // ThrowsAny also accepts subclasses such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => install);
        }
        finally { ClientInstallService.StallTimeout = stall; }
    }
}
