/*
 * These are JSON-bound models for the two local files. A missing file or property keeps the
 * initializer defaults shown here.
 */
namespace WellaTia.Models;

/// <summary>settings.json：用户在设置里选的界面语言。</summary>
public sealed class UserSettings
{
    public string Language { get; set; } = "zh";
}

/// <summary>launcher.json：官网登录器接口的地址。</summary>
public sealed class LocalConfig
{
    public const string DefaultConfigUrl = "https://www.game-site.example/api/launcher";

    public string ConfigUrl { get; set; } = DefaultConfigUrl;
}
