/*
 * Resolves the launcher's own file locations and reads or writes their JSON with the shared Web
 * options.
 */
using System.IO;
using System.Text.Json;
using WellaTia.Models;

namespace WellaTia.Services;

/// <summary>
/// 登录器自己的文件：用户设置 settings.json 在本地应用数据目录的 WellaTia 下；
/// 官网地址 launcher.json 放在登录器 exe 旁边。文件不存在时用默认值。
/// </summary>
internal static class AppPaths
{
    public const string InstanceMutexName = "WellaTia.Launcher.SingleInstance";

    public static string DataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WellaTia");

    private static string SettingsFile => Path.Combine(DataFolder, "settings.json");

    private static string LocalConfigFile => Path.Combine(AppContext.BaseDirectory, "launcher.json");

    public static UserSettings LoadUserSettings() => Read<UserSettings>(SettingsFile) ?? new UserSettings();

    public static void SaveUserSettings(UserSettings settings)
    {
        Directory.CreateDirectory(DataFolder);
        // Overwrites the whole file. IO errors propagate, and the settings window catches them and
        // shows a warning.
        File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings, JsonOptions.Default));
    }

    public static LocalConfig LoadLocalConfig() => Read<LocalConfig>(LocalConfigFile) ?? new LocalConfig();

    /// <summary>
    /// Gives null only when the file is absent or holds the JSON literal null; either way the
    /// caller falls back to a new default object. A malformed file lets JsonException propagate.
    /// </summary>
    private static T? Read<T>(string path) where T : class =>
        File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions.Default) : null;
}
