/*
 * Runs the launcher's main window, whose client root is the launcher's own folder. Construction
 * fills the texts from I18n and then hands the window to the optional skin hook. Loading repairs
 * the patch ini only when the client files are present. Settings reports true only after a save
 * succeeds, and only then are the texts reapplied, in case the language changed.
 */
using System.Windows;
using WellaTia.Services;
using WellaTia.Windows;

namespace WellaTia;

/// <summary>
/// 登录器主窗口：注册账号、设置。客户端目录就是登录器所在的目录（安装器把登录器放进客户端目录）。
/// 载入时保证补丁配置里登录器必须的几项。
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// AppContext.BaseDirectory is the folder of the launcher's assembly, so this root is fixed for
    /// the life of the process.
    /// </summary>
    private static readonly string ClientRoot = AppContext.BaseDirectory;

    public MainWindow()
    {
        InitializeComponent();
        ApplyLanguage();
        LauncherSkin.BuildMainWindow?.Invoke(this);
    }

    private void ApplyLanguage()
    {
        Title = I18n.T("app");
        TitleText.Text = I18n.T("app");
        RegisterBtn.Content = I18n.T("btn_register");
        SettingsBtn.Content = I18n.T("settings");
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // When Probe finds client files missing, the window loads without reading or writing any
        // ini.
        if (!PatchConfigService.Probe(ClientRoot).MainReady) return;
        var changed = PatchConfigService.EnsureRequired(ClientRoot);
        if (changed.Count > 0) AppLog.Info("已修正补丁配置：" + string.Join(", ", changed));
    }

    private void Register_Click(object sender, RoutedEventArgs e)
    {
        // 注册接口在官网根下，取登录器配置地址的协议和主机。
        var site = new Uri(AppPaths.LoadLocalConfig().ConfigUrl).GetLeftPart(UriPartial.Authority);
        new RegisterWindow(site) { Owner = this }.ShowDialog();
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        if (new SettingsWindow(ClientRoot) { Owner = this }.ShowDialog() == true) ApplyLanguage();
    }
}
