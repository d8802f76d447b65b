/*
 * Picks the default install folder and resolves the folder the user chose to the actual target. It
 * also holds the one HTTP client used for config requests.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using WellaTia.Models;
using WellaTia.Services;

namespace JaldaRo;

internal static partial class SetupInstall
{
    private static readonly HttpClient Http = CreateClient();

    private static HttpClient CreateClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("ElvavoSetup/1.0");
        return client;
    }

    /// <summary>优先 D 盘：避开 C 盘的 UAC 与不可见的虚拟化重定向，安装去向一眼可见。</summary>
    public static string DefaultFolder()
    {
        // A D drive that is missing, not ready or not fixed falls through to C. The two caught
        // exception types are swallowed so they lead to the same result.
        try
        {
            var drive = new DriveInfo("D");
            if (drive.IsReady && drive.DriveType == DriveType.Fixed)
            {
                return $"D:\\{SubFolder}";
            }
        }
        catch (Exception exception) when (exception is ArgumentException or IOException) { }

        return $"C:\\{SubFolder}";
    }

    /// <summary>
    /// 用户选的是上级目录时追加子目录；只认自己留下的回执文件放行续装，
    /// 否则选 D:\Games 这类非空目录会被误判成"已有"，一路拖到写入时才因其它游戏的文件冲突而失败。
    /// </summary>
    public static string ResolveTarget(string chosen)
    {
        string root = Path.GetFullPath(chosen);
        // For example, a non-empty D:\Games without the marker file resolves to D:\Games\神灵洛奇, and
        // that appended path is not checked again.
        return IsUsable(root) ? root : Path.Combine(root, SubFolder);
    }

    private static bool IsUsable(string dir)
    {
        if (!Directory.Exists(dir)) return true;
        if (File.Exists(Path.Combine(dir, ".elvavo-installing"))) return true;
        // A folder counts as usable when it does not exist, holds the .elvavo-installing marker,
        // or is completely empty.
        return !Directory.EnumerateFileSystemEntries(dir).Any();
    }
}
