/*
 * Installs the full client in a fixed order. It writes the receipt, streams the zip into the
 * target folder under a sliding stall timeout, checks size and MD5, compares the unpacked size
 * with the drive's free space, extracts each entry with overwrite, and deletes the zip. Every
 * stage reports through one progress record whose Phase names the stage; only download reports
 * carry a speed. Any failure throws out of InstallAsync and leaves the receipt and any partial
 * files on disk.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using WellaTia.Models;

namespace WellaTia.Services;

/// <param name="Phase">download、verify、inspect、extract、install 之一</param>
/// <param name="BytesReceived">已下载或已解压的字节数</param>
/// <param name="BytesTotal">总字节数，不知道时为 0</param>
/// <param name="SpeedBytes">下载的平均速度（字节/秒）</param>
public sealed record ClientInstallProgress(string Phase, long BytesReceived, long BytesTotal, double SpeedBytes);

/// <summary>
/// 下载并安装完整客户端：下载压缩包到安装目录，校验大小和 MD5，检查磁盘空间，解压覆盖，最后删掉压缩包。
/// 安装期间目录里留着回执文件，中断后再选同一目录可以续装；登陆器也就位后由安装器删掉它。
/// </summary>
internal static class ClientInstallService
{
    /// <summary>安装器据此认出自己没装完的目录（见 SetupInstall.IsUsable）。</summary>
    public const string ReceiptFile = ".elvavo-installing";

    private const string PackageFile = "client-package.zip";

    /// <summary>这么久收不到一个字节就放弃下载：断线后连接可能一直挂着，而安装期间窗口关不掉。</summary>
    internal static TimeSpan StallTimeout { get; set; } = TimeSpan.FromMinutes(1);

    /// <summary>
    /// One client is shared by the whole process, so connections can be reused across installs.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();

    private static HttpClient CreateClient()
    {
        // 客户端包有好几个 GB，下载时间不设上限。
        var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("WellaTia/1.0");
        return client;
    }

    /// <summary>只有 http / https 的绝对地址才算官网已发布。</summary>
    public static bool IsConfigured(ClientInstaller? installer) =>
        Uri.TryCreate(installer?.Url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>
    /// The work runs off the caller's context (ConfigureAwait(false)), so downloading, hashing and
    /// unpacking never hold the installer's UI thread; progress is marshalled back by the caller's Progress.
    /// </summary>
    public static async Task InstallAsync(ClientInstaller installer, string target, IProgress<ClientInstallProgress> progress)
    {
        // The receipt is written before any download starts, so even an interrupted first attempt
        // marks the folder. Its content is the package URL.
        Directory.CreateDirectory(target);
        var receipt = Path.Combine(target, ReceiptFile);
        await File.WriteAllTextAsync(receipt, installer.Url).ConfigureAwait(false);
        var package = Path.Combine(target, PackageFile);

        await DownloadAsync(installer, package, progress).ConfigureAwait(false);

        // The verify and install phases report zeros because hashing and deleting give no byte
        // progress here.
        progress.Report(new ClientInstallProgress("verify", 0, 0, 0));
        await VerifyAsync(installer, package).ConfigureAwait(false);

        using (var zip = await ZipFile.OpenReadAsync(package).ConfigureAwait(false))
        {
            // This is the uncompressed size of all entries, and directory entries count as zero.
            var total = zip.Entries.Sum(e => e.Length);
            progress.Report(new ClientInstallProgress("inspect", 0, total, 0));
            // The archive is already on disk at this point, so free space is measured after it.
            // For example, a 3 GB zip holding 8 GB of content needs 8 GB still free.
            var free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(target))!).AvailableFreeSpace;
            if (free < total) throw new IOException($"Not enough disk space: {total} bytes needed, {free} free.");

            long done = 0;
            progress.Report(new ClientInstallProgress("extract", 0, total, 0));
            foreach (var entry in zip.Entries)
            {
                var path = Path.Combine(target, entry.FullName);
                // 以 / 结尾的条目是目录。
                if (entry.Name.Length == 0) { Directory.CreateDirectory(path); continue; }
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                await entry.ExtractToFileAsync(path, overwrite: true).ConfigureAwait(false);
                // Progress counts the uncompressed bytes of finished entries, so it advances once
                // per file, not once per buffer.
                done += entry.Length;
                progress.Report(new ClientInstallProgress("extract", done, total, 0));
            }
        }

        progress.Report(new ClientInstallProgress("install", 0, 0, 0));
        // This is reached only after every entry has been extracted. The receipt file is left for
        // the caller.
        File.Delete(package);
    }

    private static async Task DownloadAsync(ClientInstaller installer, string package, IProgress<ClientInstallProgress> progress)
    {
        // The timer starts now, so connecting and waiting for headers also count against
        // StallTimeout.
        using var stall = new CancellationTokenSource(StallTimeout);
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
        // instead of being buffered in memory.
        using var resp = await Http.GetAsync(installer.Url, HttpCompletionOption.ResponseHeadersRead, stall.Token).ConfigureAwait(false);
        resp.EnsureSuccessStatusCode();
        // Uses the published Size when the server sends no Content-Length. With both missing the
        // total is 0, which means unknown.
        var total = resp.Content.Headers.ContentLength ?? installer.Size;
        var clock = Stopwatch.StartNew();
        long received = 0;
        await using var input = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false);
        // File.Create truncates an earlier partial package, so every download starts again from
        // byte zero.
        await using var output = File.Create(package);
        var buffer = new byte[81920];
        int read;
        progress.Report(new ClientInstallProgress("download", 0, total, 0));
        while ((read = await input.ReadAsync(buffer, stall.Token).ConfigureAwait(false)) > 0)
        {
            // Each chunk received pushes the deadline out again. Only a gap of StallTimeout with
            // no data cancels, so a slow but steady stream never does.
            stall.CancelAfter(StallTimeout);
            await output.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
            received += read;
            var seconds = clock.Elapsed.TotalSeconds;
            // The speed is an average over the whole download: 50 MB received after 10 s reports 5
            // MB/s. A report before any time has elapsed gives 0 instead of dividing by zero.
            progress.Report(new ClientInstallProgress("download", received, total, seconds > 0 ? received / seconds : 0));
        }
    }

    private static async Task VerifyAsync(ClientInstaller installer, string package)
    {
        var size = new FileInfo(package).Length;
        // The size is checked only when the config gives a positive size, so Size 0 skips the
        // check.
        if (installer.Size > 0 && size != installer.Size)
            throw new InvalidDataException($"Package size {size} does not match {installer.Size}.");
        if (string.IsNullOrWhiteSpace(installer.Md5)) return;
        await using var stream = File.OpenRead(package);
        // Convert.ToHexString produces uppercase hex, hence the case-insensitive comparison with
        // the trimmed config value.
        var md5 = Convert.ToHexString(await MD5.HashDataAsync(stream).ConfigureAwait(false));
        if (!md5.Equals(installer.Md5.Trim(), StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException($"Package MD5 {md5} does not match {installer.Md5}.");
    }
}
