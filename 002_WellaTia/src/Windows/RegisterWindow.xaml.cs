/*
 * Registration dialog that sends every request to one endpoint built from the site URL. After the
 * window loads, a GET reads the policy flags that show or hide the email and phone panels, or turn
 * registration off. POSTs with action "code" send verification codes, and a POST with action
 * "register" submits the form. All calls share one static HttpClient. They also share the _busy
 * flag, so only one request from this window is in flight at a time.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WellaTia.Services;

namespace WellaTia.Windows;

/// <summary>
/// 自助注册窗口，按服务器开关显示邮箱/手机号及验证码输入。
/// </summary>
public partial class RegisterWindow : Window
{
    // 复用 HttpClient（短连接无 Keep-Alive 时，每次创建新 HttpClient 会导致端口耗尽）
    private static readonly HttpClient Http = CreateClient();

    /// <summary>
    /// Every call uses this one URL and is told apart by HTTP method and the "action" field. A
    /// trailing slash on siteUrl is trimmed first, so "site/" and "site" give the same path.
    /// </summary>
    private readonly string _endpoint;
    /// <summary>
    /// Set by both the code-send and submit handlers, and cleared in their finally blocks. While it
    /// is set, a second click on either one returns immediately.
    /// </summary>
    private bool _busy;

    /// <param name="siteUrl">整合官网地址，注册接口为 {siteUrl}/api/launcher/register</param>
    public RegisterWindow(string siteUrl)
    {
        InitializeComponent();
        var baseUrl = siteUrl.TrimEnd('/');
        _endpoint = baseUrl + "/api/launcher/register";
        ApplyLanguage();
        // The policy is fetched once the window has loaded. LoadPolicyAsync catches its own
        // exceptions, so this async handler does not let failures escape.
        Loaded += async (_, _) => await LoadPolicyAsync();
    }

    /// <summary>
    /// 带 UA / Accept 头的 HttpClient。
    /// </summary>
    private static HttpClient CreateClient()
    {
        // A request slower than 20 seconds throws. The callers' catch blocks turn that into a
        // logged warning or error and a message.
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("WellaTia/1.0");
        client.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        return client;
    }

    private void ApplyLanguage()
    {
        Title = I18n.T("reg_title");
        TitleText.Text = I18n.T("reg_title");
        HintText.Text = I18n.T("reg_hint");
        UserLabel.Text = I18n.T("reg_user");
        PassLabel.Text = I18n.T("reg_pass");
        ConfirmLabel.Text = I18n.T("reg_confirm");
        EmailLabel.Text = I18n.T("reg_email");
        PhoneLabel.Text = I18n.T("reg_phone");
        EmailCodeLabel.Text = I18n.T("reg_email_code");
        PhoneCodeLabel.Text = I18n.T("reg_phone_code");
        EmailCodeBtn.Content = I18n.T("reg_send");
        PhoneCodeBtn.Content = I18n.T("reg_send");
        AgreeBox.Content = I18n.T("reg_agree");
        OkBtn.Content = I18n.T("reg_submit");
    }

    /// <summary>
    /// GET 注册端点，按服务器开关显示邮箱/手机号输入框与验证码输入框。
    /// registerEnabled=false 时显示提示并禁用提交按钮。
    /// </summary>
    private async Task LoadPolicyAsync()
    {
        try
        {
            using var resp = await Http.GetAsync(_endpoint);
            // The HTTP status is not checked here. Any JSON body is read as policy, and a non-JSON
            // body throws and ends in the catch block.
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
            var root = doc.RootElement;
            // Only an explicit JSON false closes registration. A missing or non-boolean value
            // leaves the form open.
            if (root.TryGetProperty("registerEnabled", out var en) && en.ValueKind == JsonValueKind.False)
            {
                ErrorText.Text = I18n.T("reg_closed");
                OkBtn.IsEnabled = false;
                return;
            }
            EmailPanel.Visibility = Flag(root, "emailRequired") ? Visibility.Visible : Visibility.Collapsed;
            EmailCodePanel.Visibility = Flag(root, "emailVerify") ? Visibility.Visible : Visibility.Collapsed;
            PhonePanel.Visibility = Flag(root, "phoneRequired") ? Visibility.Visible : Visibility.Collapsed;
            PhoneCodePanel.Visibility = Flag(root, "phoneVerify") ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            AppLog.Warn("读取注册开关失败：" + ex.Message);
            ErrorText.Text = I18n.T("reg_policy_fail");
        }
    }

    /// <summary>
    /// Only a JSON true counts. A missing property, the string "true", or the number 1 all give
    /// false, which collapses that panel.
    /// </summary>
    private static bool Flag(JsonElement root, string name) =>
        root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

    private async void SendEmailCode_Click(object sender, RoutedEventArgs e) =>
        await SendCodeAsync("email", EmailBox.Text, EmailCodeBtn);

    private async void SendPhoneCode_Click(object sender, RoutedEventArgs e) =>
        await SendCodeAsync("phone", PhoneBox.Text, PhoneCodeBtn);

    private async Task SendCodeAsync(string channel, string target, System.Windows.Controls.Button button)
    {
        // A code send and a registration can't overlap. A click that arrives while another request
        // is running is dropped, not queued.
        if (_busy) return;
        ErrorText.Text = "";
        _busy = true;
        button.IsEnabled = false;
        try
        {
            // Produces JSON such as {"action":"code","channel":"email","target":"..."}. The target
            // is sent exactly as typed, without the trimming the register call applies.
            var payload = JsonSerializer.Serialize(new { action = "code", channel, target });
            using var resp = await Http.PostAsync(_endpoint, new StringContent(payload, Encoding.UTF8, "application/json"));
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
            var root = doc.RootElement;
            if (root.TryGetProperty("ok", out var ok) && ok.ValueKind == JsonValueKind.True)
                ErrorText.Text = I18n.T("reg_code_sent");
            else
                ErrorText.Text = ReadError(root);
        }
        catch (Exception ex)
        {
            AppLog.Error("发送验证码失败", ex);
            ErrorText.Text = I18n.T("reg_net");
        }
        finally
        {
            _busy = false;
            // The button comes back after both success and failure, so the user can ask for
            // another code right away.
            button.IsEnabled = true;
        }
    }

    private async void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        ErrorText.Text = "";
        var username = UserBox.Text.Trim();
        var pass = PassBox.Password;
        var confirm = ConfirmBox.Password;
        // 账号/密码的格式由服务端校验，这里只比对两次密码
        if (pass != confirm)
        {
            ErrorText.Text = I18n.T("reg_mismatch");
            return;
        }
        // IsChecked is a nullable bool, so the indeterminate state (null) counts as not agreed.
        if (AgreeBox.IsChecked != true)
        {
            ErrorText.Text = I18n.T("reg_need_agree");
            return;
        }

        _busy = true;
        OkBtn.IsEnabled = false;
        try
        {
            // Email, phone and both codes are always sent, even when their panels are collapsed.
            // In that case they are usually empty strings.
            var payload = JsonSerializer.Serialize(new
            {
                action = "register",
                username,
                password = pass,
                email = EmailBox.Text.Trim(),
                phone = PhoneBox.Text.Trim(),
                emailCode = EmailCodeBox.Text.Trim(),
                phoneCode = PhoneCodeBox.Text.Trim(),
                agree = true
            });
            using var resp = await Http.PostAsync(_endpoint, new StringContent(payload, Encoding.UTF8, "application/json"));
            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
            var root = doc.RootElement;
            if (root.TryGetProperty("ok", out var ok) && ok.ValueKind == JsonValueKind.True)
            {
                // ToString accepts a numeric or a string uid alike. A missing uid shows as an
                // empty string.
                var uid = root.TryGetProperty("uid", out var u) ? u.ToString() : "";
                // A JSON null "username" makes GetString return null, and the ?? below falls back
                // to the name the user typed.
                var account = root.TryGetProperty("username", out var a) ? a.GetString() : username;
                LauncherSkin.Show(I18n.T("reg_done", account ?? username, uid), I18n.T("reg_title"), MessageBoxButton.OK, MessageBoxImage.Information);
                // Tells the caller of ShowDialog that an account was created. The finally block
                // still runs after Close.
                DialogResult = true;
                Close();
                return;
            }
            ErrorText.Text = ReadError(root);
        }
        catch (Exception ex)
        {
            AppLog.Error("注册失败", ex);
            ErrorText.Text = I18n.T("reg_net");
        }
        finally
        {
            _busy = false;
            OkBtn.IsEnabled = true;
        }
    }

    /// <summary>
    /// Uses the server's "error" text only when it is a non-blank string. Anything else falls back
    /// to the generic failure message.
    /// </summary>
    private static string ReadError(JsonElement root)
    {
        if (root.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.String)
        {
            var msg = e.GetString();
            if (!string.IsNullOrWhiteSpace(msg)) return msg!;
        }
        return I18n.T("reg_fail");
    }

    private void Title_Drag(object sender, MouseButtonEventArgs e)
    {
        // DragMove needs the left button to be down, so other buttons are ignored.
        if (e.ChangedButton == MouseButton.Left) DragMove();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
