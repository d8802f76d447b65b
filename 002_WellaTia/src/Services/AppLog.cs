/*
 * Appends timestamped lines to one log file, creating the folder first when needed. All writes go
 * through a single lock, so concurrent calls from the UI and background tasks in this process
 * don't interleave within a line.
 */
using System.IO;

namespace WellaTia.Services;

/// <summary>
/// 登录器日志：每条一行，带时间，追加到本地应用数据目录下的 WellaTia\launcher.log。写不进去就算了，从不抛异常。
/// </summary>
internal static class AppLog
{
    private static readonly object Gate = new();

    public static string FilePath => Path.Combine(AppPaths.DataFolder, "launcher.log");

    public static void Info(string message) => Write("INFO", message);

    public static void Warn(string message) => Write("WARN", message);

    public static void Error(string message, Exception exception) => Write("ERROR", message + "：" + exception);

    private static void Write(string level, string message)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.DataFolder);
                // Time is local with second precision. Error appends the exception's ToString,
                // which can span several lines.
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // 日志只是辅助，写失败不影响登录器。
        }
    }
}
