/*
 * Declares the launcher executable name checked after installation and the subfolder name appended
 * to default and resolved targets.
 */
using System.Net.Http;
using System.Text.Json;
using WellaTia.Models;
using WellaTia.Services;

namespace JaldaRo;

/// <summary>安装所用的登陆器文件名与默认子目录名。</summary>
internal static partial class SetupInstall
{
    public const string LauncherExe = "神灵洛奇登陆器.exe";
    private const string SubFolder = "神灵洛奇";
}
