/*
 * Builds the settings dialog from the patch switch table. Probe decides whether any switches are
 * shown, Read supplies their current values, and each switch gets an editor whose initial input
 * string is remembered. On save the language is stored if it changed. Each editor's input is then
 * compared with that remembered string, normalized, and compared with the value read from the ini,
 * and only the survivors go to PatchConfigService.Write. DialogResult becomes true only when no
 * exception was thrown.
 */
using System.Windows;
using System.Windows.Controls;
using WellaTia.Models;
using WellaTia.Services;

namespace WellaTia.Windows;

/// <summary>
/// 设置窗口：界面语言和补丁开关。开关按 <see cref="PatchSwitches.Groups"/> 分组，
/// 编辑器按开关种类给出；保存时逐项归一化，只把改过的值写进客户端目录的 ini。
/// </summary>
public partial class SettingsWindow : Window
{
    private readonly string _clientRoot;
    /// <summary>
    /// Holds the ini values keyed by switch key. It stays empty when client files are missing, and
    /// then _editors stays empty too.
    /// </summary>
    private Dictionary<string, string> _values = [];
    /// <summary>
    /// Shown is the editor's input at build time, in InputOf's string form, so editors the user
    /// never touched can be skipped.
    /// </summary>
    private readonly List<(PatchSpec Spec, Control Editor, string Shown)> _editors = [];

    public SettingsWindow(string clientRoot)
    {
        InitializeComponent();
        _clientRoot = clientRoot;
        Title = I18n.T("settings");
        LanguageLabel.Text = I18n.T("language");
        SaveBtn.Content = I18n.T("set_save");
        CancelBtn.Content = I18n.T("set_cancel");
        LanguageBox.ItemsSource = I18n.Languages;
        // If no language matches, the box has no selection and Save skips the language step.
        LanguageBox.SelectedItem = I18n.Languages.FirstOrDefault(l => l.Id == I18n.Lang);
        BuildSwitches();
        LauncherSkin.PrepareSettings?.Invoke(this);
    }

    private void BuildSwitches()
    {
        var state = PatchConfigService.Probe(_clientRoot);
        // With client files missing, only a notice listing them is shown and Save has nothing to
        // collect.
        if (!state.MainReady)
        {
            SwitchPanel.Children.Add(new TextBlock
            {
                Text = I18n.T("set_game_missing", string.Join(", ", state.Missing())),
                TextWrapping = TextWrapping.Wrap,
            });
            return;
        }

        _values = PatchConfigService.Read(_clientRoot);
        foreach (var group in PatchSwitches.Groups)
        {
            SwitchPanel.Children.Add(new TextBlock
            {
                Text = I18n.T("grp_" + group), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 12, 0, 4),
            });
            foreach (var spec in PatchSwitches.All.Where(s => s.Group == group))
            {
                // The value is indexed directly, so Read has to return every key in
                // PatchSwitches.All. The tests show an absent key comes back as an empty string.
                var editor = CreateEditor(spec, _values[spec.Key]);
                // Shown is taken from the editor, not from the raw value, so a Toggle reads back
                // as "1" or "0" whatever text the ini held.
                _editors.Add((spec, editor, InputOf(editor)));
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                // The editor is docked right before the label is added, so the label, as the last
                // child, fills the remaining width.
                DockPanel.SetDock(editor, Dock.Right);
                row.Children.Add(editor);
                row.Children.Add(new TextBlock { Text = PatchTexts.Name(spec), VerticalAlignment = VerticalAlignment.Center });
                var detail = PatchTexts.Detail(spec);
                if (detail.Length > 0) row.ToolTip = detail;
                SwitchPanel.Children.Add(row);
            }
        }
    }

    private static Control CreateEditor(PatchSpec spec, string value)
    {
        switch (spec.Kind)
        {
            case SwitchKind.Toggle:
                return new CheckBox { IsChecked = PatchConfigService.IsOn(value), VerticalAlignment = VerticalAlignment.Center };
            case SwitchKind.Choice:
                var box = new ComboBox { Width = 200, DisplayMemberPath = "Label", SelectedValuePath = "Value" };
                box.ItemsSource = spec.Options.Select(o => new { Value = o, Label = PatchTexts.OptionLabel(spec, o) }).ToList();
                // An unparsable value selects option 0.
                box.SelectedValue = int.TryParse(value, out var chosen) ? chosen : 0;
                return box;
            default: // Number、Text
                return new TextBox { Text = value, Width = spec.Kind == SwitchKind.Number ? 80 : 200 };
        }
    }

    private static string InputOf(Control editor) => editor switch
    {
        CheckBox check => check.IsChecked == true ? "1" : "0",
        ComboBox box => box.SelectedValue?.ToString() ?? "",
        _ => ((TextBox)editor).Text,
    };

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The language is applied and saved first, so it stays changed even if the ini write
            // below throws.
            if (LanguageBox.SelectedItem is I18n.LangOpt lang && lang.Id != I18n.Lang)
            {
                I18n.Set(lang.Id);
                AppPaths.SaveUserSettings(new UserSettings { Language = lang.Id });
            }

            var changes = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var (spec, editor, shown) in _editors)
            {
                // 只看用户动过的编辑器；不合法的输入（比如数字框里填了字）保持原值不动。
                var input = InputOf(editor);
                // An entry needs three things: the input differs from its initial form,
                // TryNormalize accepts it, and the result differs from the file. Ticking a box on
                // and back off leaves input equal to shown, so nothing is written for it.
                if (input != shown && PatchSwitches.TryNormalize(spec, input, out var value) && value != _values[spec.Key])
                    changes[spec.Key] = value;
            }
            PatchConfigService.Write(_clientRoot, changes);
        }
        catch (Exception ex)
        {
            AppLog.Error("保存设置失败", ex);
            // The dialog stays open after a failure, so the user can try again or cancel.
            LauncherSkin.Show(this, I18n.T("set_save_fail", ex.Message), I18n.T("settings"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Setting DialogResult closes the dialog and makes ShowDialog return true, which tells the
        // main window to reapply its texts.
        DialogResult = true;
    }

    /// <summary>
    /// Closing without a DialogResult means the main window doesn't reapply its texts.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e) => Close();
}
