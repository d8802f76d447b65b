namespace WellaTia.Services;

/// <summary>补丁项写在哪个 ini。</summary>
internal enum PatchFile
{
    Main,    // ijlxx.ini（PATCH 段）
    Extra,   // SwPatch.ini
}

/// <summary>补丁项在界面上用哪种编辑器。</summary>
internal enum SwitchKind
{
    Toggle,  // 开 / 关
    Choice,  // 从 Options 里选一项
    Number,  // Min..Max 的整数
    Text,    // 带引号的文本
}

/// <summary>一个补丁项的元数据。</summary>
internal sealed record PatchSpec(
    string Key,
    string Group,
    SwitchKind Kind = SwitchKind.Toggle)
{
    /// <summary>
    /// Defaults to Main, the first enum value, so only specs that set Extra go to SwPatch.ini.
    /// </summary>
    public PatchFile File { get; init; }
    public string Section { get; init; } = "PATCH";
    public int Min { get; init; }
    public int Max { get; init; }
    public bool AllowZero { get; init; }
    public int[] Options { get; init; } = [];
    public string Fallback { get; init; } = "";

    /// <summary>自定义文本里必带的占位符；缺了就回退默认值，免得显示乱掉。</summary>
    public string MustContain { get; init; } = "";
}

/// <summary>
/// 补丁目录。分组和分组里的顺序是给用户看的。
/// </summary>
internal static partial class PatchSwitches
{
    /// <summary>显示顺序。和各项所在的文件无关。</summary>
    public static readonly string[] Groups =
        ["view", "map", "fight", "ui", "handy", "win", "sound", "other"];

    /// <summary>归一化一个值。合法返回 true 并写回 <paramref name="value"/>；不合法返回 false。</summary>
    public static bool TryNormalize(PatchSpec spec, string input, out string value)
    {
        value = "";
        // The trimmed form serves Toggle, Choice and Number. Text works on the raw input.
        var v = (input ?? "").Trim();

        switch (spec.Kind)
        {
            case SwitchKind.Toggle:
                value = PatchConfigService.IsOn(v) ? "1" : "0";
                return true;

            case SwitchKind.Choice:
                if (!int.TryParse(v, out var c) || !spec.Options.Contains(c)) return false;
                value = c.ToString();
                return true;

            case SwitchKind.Number:
                if (!int.TryParse(v, out var n)) return false;
                // AllowZero lets 0 bypass the range. ModifyExtendSight keeps 0, but 5 clamps to
                // 10000.
                if (n == 0 && spec.AllowZero) { value = "0"; return true; }
                // Out-of-range numbers are clamped rather than rejected: 50000 in 10000–30000
                // becomes 30000.
                value = Math.Clamp(n, spec.Min, spec.Max).ToString();
                return true;

            default: // Text
                // Quotes and line breaks are removed because the value is written quoted on a
                // single ini line.
                var t = (input ?? "").Replace("\"", "").Replace("\r", "").Replace("\n", "");
                if (string.IsNullOrWhiteSpace(t)) t = spec.Fallback;
                if (spec.MustContain.Length > 0 && !t.Contains(spec.MustContain, StringComparison.Ordinal))
                    t = spec.Fallback;
                value = t;
                return true;
        }
    }
}
