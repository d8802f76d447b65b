/*
 * These models hold the part of the site's launcher JSON that the installer reads.
 */
namespace WellaTia.Models;

/// <summary>官网登录器接口（configUrl）返回的 json 里，安装器用到的部分。</summary>
public sealed class RemoteConfig
{
    private ClientInstaller _clientInstaller = new();

    /// <summary>完整客户端安装包；json 里没有或为 null 时是一个空的（未发布）。</summary>
    public ClientInstaller ClientInstaller
    {
        get => _clientInstaller;
        // A JSON null is swapped for an empty installer, so callers never see null. IsConfigured
        // then reports that installer as unpublished, because its Url is null.
        set => _clientInstaller = value ?? new();
    }

    /// <summary>单独下载登录器的地址。</summary>
    public string? LauncherUrl { get; set; }
}

/// <summary>完整客户端压缩包：地址、字节数和 MD5（后两项为 0 / 空时不校验）。</summary>
public sealed class ClientInstaller
{
    public string? Url { get; set; }
    public long Size { get; set; }
    public string? Md5 { get; set; }
}
