/*
 * Runs the online install. RunAsync fetches the remote config and hands the client package to
 * ClientInstallService, passing a Feed that turns its phase reports into an overall percent and
 * localized messages. It downloads the launcher separately when the package lacks one and finally
 * deletes the receipt file. HTTP, timeout and JSON failures while reading the config, an
 * unpublished client and an unusable launcher URL all become InvalidOperationException with a
 * localized message. Step values index the four language tables in Texts, so the enum order and
 * each table's order must match.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using WellaTia.Models;
using WellaTia.Services;

namespace JaldaRo;

/// <summary>
/// 安装包本体只有自己：客户端压缩包与登陆器一律由官网在线下载。
/// 这样每次修复客户端或更换启动器只改官网一处，安装包永远是最新入口。
/// </summary>
internal static partial class SetupInstall
{
    /// <summary>
    /// 从官网读取配置并安装完整客户端；客户端包里没有登陆器时再单独下载。
    /// 连不上官网或官网尚未发布客户端时抛出异常。
    /// </summary>
    public static async Task RunAsync(InstallerWindow window, string target, IProgress<InstallationProgress> progress)
    {
        string lang = window.InterfaceLanguageCode;
        progress.Report(new InstallationProgress(0, Text(lang, Step.Config)));
        // The config URL comes from the local config. FetchConfigAsync wraps HTTP, timeout and
        // JSON failures in the localized Offline message.
        RemoteConfig remote = await FetchConfigAsync(AppPaths.LoadLocalConfig().ConfigUrl, lang);

        WellaTia.Models.ClientInstaller installer = remote.ClientInstaller;
        if (!ClientInstallService.IsConfigured(installer))
        {
            throw new InvalidOperationException(Text(lang, Step.NotPublished));
        }

        var feed = new Feed(progress, lang);
        await ClientInstallService.InstallAsync(installer, target, feed);
        // The launcher check runs against the finished target, so a package that already ships the
        // launcher skips the download.
        string launcher = Path.Combine(target, LauncherExe);
        // 客户端包里没有登陆器时，按官网给出的地址单独下载。
        if (!File.Exists(launcher))
        {
            // Only an absolute http or https URL is accepted; anything else, including a null or
            // relative URL, ends the install with the NoLauncher message.
            if (!Uri.TryCreate(remote.LauncherUrl, UriKind.Absolute, out Uri? link) || (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps))
            {
                throw new InvalidOperationException(Text(lang, Step.NoLauncher));
            }

            progress.Report(new InstallationProgress(99, Text(lang, Step.Launcher)));
            await DownloadLauncherAsync(link, launcher);
        }

        // This runs only after every earlier step has succeeded, so a failed install leaves any
        // existing receipt in place.
        File.Delete(Path.Combine(target, ClientInstallService.ReceiptFile));
        progress.Report(new InstallationProgress(100, Text(lang, Step.Done)));
    }

    private static async Task<RemoteConfig> FetchConfigAsync(string url, string lang)
    {
        try
        {
            using HttpResponseMessage resp = await Http.GetAsync(url);
            resp.EnsureSuccessStatusCode();
            Stream body = await resp.Content.ReadAsStreamAsync();
            await using var stream = body;
            // A JSON null body deserializes to null; it is turned into InvalidDataException so
            // that it takes the same Offline path.
            return await JsonSerializer.DeserializeAsync<RemoteConfig>(stream, JsonOptions.Default)
                ?? throw new InvalidDataException("empty");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or InvalidDataException)
        {
            throw new InvalidOperationException(string.Format(Text(lang, Step.Offline), ex.Message), ex);
        }
    }

    private static async Task DownloadLauncherAsync(Uri url, string path)
    {
        string part = path + ".part";
        // This uses a separate client with a 10-minute timeout, because the shared Http client
        // stops after 20 seconds.
        using var client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("ElvavoSetup/1.0");
        using HttpResponseMessage resp = await client.GetAsync(url);
        resp.EnsureSuccessStatusCode();
        Stream input = await resp.Content.ReadAsStreamAsync();
        // Both streams are closed before the move, so the .part file is complete and released when
        // it is renamed.
        await using (input) { await using var output = File.Create(part); await input.CopyToAsync(output); }
        // 先写临时文件，下载完整后再更名覆盖。
        File.Move(part, path, overwrite: true);
    }

    /// <summary>
    /// Picks the largest unit the value reaches: 1610612736 bytes gives 1.50 GB, 5242880 gives 5.0
    /// MB, and anything under 1 MB is shown in whole KB.
    /// </summary>
    private static string Size(long bytes)
    {
        if (bytes >= 1024L * 1024 * 1024) return $"{bytes / (1024.0 * 1024 * 1024):0.00} GB";
        if (bytes >= 1024 * 1024) return $"{bytes / (1024.0 * 1024):0.0} MB";
        return $"{bytes / 1024.0:0} KB";
    }

    /// <summary>按界面语言取安装步骤文案，未知语言回退中文。</summary>
    private static string Text(string lang, Step step)
    {
        // Indexes by the enum's numeric value, so Step.Verify (10) reads the last entry of each
        // table.
        return (Texts.TryGetValue(lang, out string[]? steps) ? steps : Texts["zh"])[(int)step];
    }

    private static readonly Dictionary<string, string[]> Texts = new()
    {
        ["zh"] = new[]
        {
            "正在读取官网安装信息…",
            "连接官网失败，请检查网络后重试。（{0}）",
            "官网暂未发布完整客户端安装包，请稍后再试。",
            "正在下载完整客户端 {0} / {1}（{2}/秒）",
            "正在校验安装包和磁盘空间…",
            "正在解压完整客户端，文件较多，请耐心等待…",
            "正在写入安装目录…",
            "正在下载登陆器…", "安装包里没有登陆器，官网也没有提供登陆器下载地址。",
            "安装完成", "正在校验安装包（约 1 分钟）…",
        },
        ["en"] = new[]
        {
            "Reading installation info from the official site…",
            "Could not reach the official site. Check your network and try again. ({0})",
            "The full client package has not been published yet. Please try again later.",
            "Downloading the full client {0} / {1} ({2}/s)",
            "Checking the package and disk space…",
            "Extracting the full client. This may take a while…",
            "Writing to the installation folder…",
            "Downloading the launcher…", "The package has no launcher and the site provides no launcher download.",
            "Installation complete", "Verifying the package (about 1 minute)…",
        },
        ["ja"] = new[]
        {
            "公式サイトからインストール情報を取得中…",
            "公式サイトに接続できません。ネットワークを確認して再試行してください。（{0}）",
            "クライアントのインストールパッケージはまだ公開されていません。後ほどお試しください。",
            "クライアントをダウンロード中 {0} / {1}（{2}/秒）",
            "パッケージとディスク容量を確認中…",
            "クライアントを展開中です。しばらくお待ちください…",
            "インストール先に書き込み中…",
            "ランチャーをダウンロード中…", "パッケージにランチャーがなく、公式サイトにもダウンロード先がありません。",
            "インストール完了", "パッケージを検証中（約 1 分）…",
        },
        ["ko"] = new[]
        {
            "공식 사이트에서 설치 정보를 불러오는 중…",
            "공식 사이트에 연결하지 못했습니다. 네트워크를 확인한 뒤 다시 시도하세요. ({0})",
            "전체 클라이언트 설치 파일이 아직 공개되지 않았습니다. 잠시 후 다시 시도하세요.",
            "전체 클라이언트 다운로드 중 {0} / {1} ({2}/초)",
            "설치 파일과 디스크 공간을 확인하는 중…",
            "전체 클라이언트 압축을 푸는 중입니다. 잠시 기다려 주세요…",
            "설치 폴더에 쓰는 중…",
            "런처를 다운로드하는 중…", "설치 파일에 런처가 없고 공식 사이트에도 런처 다운로드 주소가 없습니다.",
            "설치 완료", "설치 파일 검증 중 (약 1분)…",
        },
    };

    /// <summary>
    /// Maps ClientInstallService phases onto the overall bar. Download fills 0–85, verify sits at
    /// 85, inspect at 88, extract fills 88–98 and install sits at 98. RunAsync then adds 99 for the
    /// launcher and 100 at the end.
    /// </summary>
    private sealed class Feed(IProgress<InstallationProgress> target, string lang) : IProgress<ClientInstallProgress>
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private string _phase = "";
        /// <summary>
        /// Starting at -1000 lets the first report through even within the first 200 ms.
        /// </summary>
        private long _lastTick = -1000;

        public void Report(ClientInstallProgress value)
        {
            long now = _clock.ElapsedMilliseconds;
            // Repeated reports of the same phase within 200 ms are dropped, while a phase change
            // always passes, so the first message of each phase is shown.
            if (value.Phase == _phase && now - _lastTick < 200)
            {
                return;
            }

            _phase = value.Phase;
            _lastTick = now;

            // Unknown phases produce no report here, but they still reset the phase and time
            // above.
            switch (value.Phase)
            {
                case "download":
                    // With no known total the fraction is 0. Otherwise, 512 MB of 2 GB gives 0.25
                    // × 85 = 21.25 percent.
                    double downloaded = value.BytesTotal > 0 ? Math.Clamp((double)value.BytesReceived / value.BytesTotal, 0, 1) : 0;
                    string downloadLine = string.Format(Text(lang, Step.Download),
                        Size(value.BytesReceived), Size(value.BytesTotal), Size((long)value.SpeedBytes));
                    target.Report(new InstallationProgress(downloaded * 85, downloadLine));
                    break;
                case "verify":
                    target.Report(new InstallationProgress(85, Text(lang, Step.Verify)));
                    break;
                case "inspect":
                    target.Report(new InstallationProgress(88, Text(lang, Step.Inspect)));
                    break;
                case "extract":
                    double extracted = value.BytesTotal > 0 ? Math.Clamp((double)value.BytesReceived / value.BytesTotal, 0, 1) : 0;
                    string extractLine = value.BytesTotal > 0 ? " " + Size(value.BytesReceived) + " / " + Size(value.BytesTotal) : "";
                    // For example, 300 of 600 MB extracted gives 88 + 0.5 × 10 = 93 percent, with
                    // the two sizes appended to the message.
                    target.Report(new InstallationProgress(88 + extracted * 10, Text(lang, Step.Extract) + extractLine));
                    break;
                case "install":
                    target.Report(new InstallationProgress(98, Text(lang, Step.Move)));
                    break;
            }
        }
    }

    /// <summary>
    /// Adding a step means appending a string at the same position in all four tables.
    /// </summary>
    private enum Step
    {
        Config, Offline, NotPublished, Download, Inspect, Extract, Move, Launcher, NoLauncher, Done, Verify
    }
}
