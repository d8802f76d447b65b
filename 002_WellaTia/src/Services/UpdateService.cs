/*
 * Handles the cleanup after a self-update. The new version reads the updater's process id from its
 * arguments, drops a temp-folder beacon named after that id, and deletes the .old copy beside its
 * executable. It can also report the entry assembly version. Beacon and cleanup failures from IO
 * or access errors are logged as warnings rather than thrown.
 */
using System.IO;
using System.Reflection;

namespace WellaTia.Services;

/// <summary>
/// 自更新的善后：更新器用 <c>--updated-from &lt;pid&gt;</c> 启动新版本，新版本在临时目录写下存活信标，
/// 并清掉替换时留下的 <c>&lt;exe&gt;.old</c>。
/// </summary>
internal static class UpdateService
{
    private const string UpdatedFromArg = "--updated-from";

    /// <summary>更新器的进程号；没有这个参数或不是正整数时为 0。</summary>
    public static int ParseUpdatedFrom(string[] args)
    {
        var at = Array.IndexOf(args, UpdatedFromArg);
        // Only the value right after the first flag is used. A trailing flag, text such as "abc"
        // or a value such as -3 all give 0.
        return at >= 0 && at + 1 < args.Length && int.TryParse(args[at + 1], out var pid) && pid > 0 ? pid : 0;
    }

    /// <summary>信标文件 WellaTia-alive-&lt;pid&gt;，内容是本进程号，更新器看到它就知道新版本起来了。</summary>
    public static void SignalAlive(int updaterPid)
    {
        var beacon = Path.Combine(Path.GetTempPath(), $"WellaTia-alive-{updaterPid}");
        try { File.WriteAllText(beacon, Environment.ProcessId.ToString()); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { AppLog.Warn("写存活信标失败：" + ex.Message); }
    }

    public static string LocalVersion() =>
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";

    public static void CleanupSelfUpdateLeftovers()
    {
        if (Environment.ProcessPath is not { } exe) return;
        var old = exe + ".old";
        try { if (File.Exists(old)) File.Delete(old); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { AppLog.Warn("删除旧版本失败：" + ex.Message); }
    }
}
