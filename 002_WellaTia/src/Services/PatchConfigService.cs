using System.IO;

namespace WellaTia.Services;

/// <summary>
/// 补丁配置层。主模块的开关写进 <see cref="MainIni"/>；
/// SwPatch 模块的开关写进 <c>SwPatch.ini</c>（不存在时用 <see cref="IniFile.CreateAnsi"/> 新建）。
/// 另外维护一个 <see cref="ModuleState"/> 探测「哪些模块在、能不能用」。
/// </summary>
internal static class PatchConfigService
{
    public const string MainIni  = "ijlxx.ini";
    public const string ExtraIni = "SwPatch.ini";

    /// <summary>SwPatch 的总开关；没它其余开关不生效。</summary>
    private const string ExtraMaster = "EnableHsPatch";

    /// <summary>登录器无论如何都要保证的项。</summary>
    private static readonly (string Key, string Value)[] Required =
    [
        ( "Server",          "1" ),
        ( "UseDataFolder",   "1" ),
        ( "BlockEndingAds",  "1" ),
        ( "DisableLazyPatch", "0" ),
    ];

    /// <summary>两个可链载的增强模块；放在根目录时登记到 PATCH 段。</summary>
    private static readonly string[] ChainModules = ["ime_candidate_fix.dll", "login_background_fit.dll"];

    // ------------------------------------------------------------- 探测
    public sealed record ModuleState(
        bool Client,           // Client.exe
        bool MainModule,       // ijl11.dll
        bool MainConfig,       // ijlxx.ini
        bool MainData,         // ijlxx.dat
        bool ExtraModule,      // dinput8.dll
        bool LoginModule)      // dy.dll
    {
        /// <summary>
        /// Only the four main files decide readiness. ExtraModule and LoginModule can be false
        /// while MainReady is true.
        /// </summary>
        public bool MainReady => Client && MainModule && MainConfig && MainData;

        /// <summary>
        /// Yields exactly the files MainReady checks, so an empty result means MainReady is true.
        /// </summary>
        public IEnumerable<string> Missing()
        {
            if (!Client)     yield return "Client.exe";
            if (!MainModule) yield return "ijl11.dll";
            if (!MainConfig) yield return MainIni;
            if (!MainData)   yield return "ijlxx.dat";
        }
    }

    public static ModuleState Probe(string clientRoot)
    {
        // Only called after the guard below, so Path.Combine never receives a blank root.
        bool Has(string name) => File.Exists(Path.Combine(clientRoot, name));

        // A blank or absent root reports every module as missing instead of throwing.
        if (string.IsNullOrWhiteSpace(clientRoot) || !Directory.Exists(clientRoot))
            return new ModuleState(false, false, false, false, false, false);

        return new ModuleState(
            Client:       Has("Client.exe"),
            MainModule:   Has("ijl11.dll"),
            MainConfig:   Has(MainIni),
            MainData:     Has("ijlxx.dat"),
            ExtraModule:  Has("dinput8.dll"),
            LoginModule:  Has("dy.dll"));
    }

    // ------------------------------------------------------------- 读
    /// <summary>读出全部受管开关的当前值（未出现则为空串）。</summary>
    public static Dictionary<string, string> Read(string clientRoot)
    {
        // Ordinal keys: callers must use the catalog's exact casing when looking values up.
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        var mainPath  = Path.Combine(clientRoot, MainIni);
        var extraPath = Path.Combine(clientRoot, ExtraIni);

        var main  = File.Exists(mainPath)  ? IniFile.Load(mainPath)  : null;
        var extra = File.Exists(extraPath) ? IniFile.Load(extraPath) : null;

        // A missing SwPatch.ini counts as the master switch being off.
        var extraOn = extra is not null && IsOn(extra.Get("PATCH", ExtraMaster));

        foreach (var spec in PatchSwitches.All)
        {
            string value;
            if (spec.File == PatchFile.Extra)
            {
                // SwPatch 总开关没开时，里面的开关一律视为关
                value = extraOn ? extra!.Get(spec.Section, spec.Key) ?? "" : "0";
                // SwPatch switches are never reported as empty; absent means "0". Main switches
                // stay "" when the file or key is missing.
                if (value.Length == 0) value = "0";
            }
            else
            {
                value = main?.Get(spec.Section, spec.Key) ?? "";
                // Text values are stored quoted. Read strips the quotes and Write adds them back,
                // so the UI only sees the bare text.
                if (spec.Kind == SwitchKind.Text) value = Unquote(value);
            }
            // The map is keyed by name only, so keys must stay unique across both files and all
            // sections.
            map[spec.Key] = value;
        }
        return map;
    }

    // ------------------------------------------------------------- 写
    /// <summary>
    /// 把 <paramref name="changes"/> 应用到对应 ini，返回实际写过的文件名。
    /// 只碰传进来的键，其余一字不动。
    /// </summary>
    public static List<string> Write(string clientRoot, IReadOnlyDictionary<string, string> changes)
    {
        var written = new List<string>();
        // With no changes, no file is opened, even a missing one.
        if (changes.Count == 0) return written;

        // ToDictionary throws on a duplicate key. Change keys not in the catalog match neither
        // branch below and are ignored.
        var specs = PatchSwitches.All.ToDictionary(s => s.Key, StringComparer.Ordinal);

        // ---------- 主模块 ----------
        var mainChanges = changes.Where(c => specs.TryGetValue(c.Key, out var s) && s.File == PatchFile.Main).ToList();
        // ijlxx.ini is required only when a main-file key changes. SwPatch-only edits succeed
        // without it.
        if (mainChanges.Count > 0)
        {
            var path = Path.Combine(clientRoot, MainIni);
            // The main file is never created here, unlike SwPatch.ini.
            if (!File.Exists(path)) throw new FileNotFoundException(I18n.T("patch_missing_file", MainIni), path);

            var ini = IniFile.Load(path);
            foreach (var (key, value) in mainChanges)
            {
                var spec = specs[key];
                // The value is written as given apart from quoting; normalizing (TryNormalize) is
                // the caller's job.
                var raw = spec.Kind == SwitchKind.Text ? Quote(value) : value;
                ini.Set(spec.Section, key, raw);
            }
            // The file is saved and reported only when the set calls left it dirty.
            if (ini.Dirty) { ini.Save(path); written.Add(MainIni); }
        }

        // ---------- SwPatch ----------
        if (changes.Keys.Any(k => specs.TryGetValue(k, out var s) && s.File == PatchFile.Extra))
        {
            var path = Path.Combine(clientRoot, ExtraIni);
            var existed = File.Exists(path);
            var ini = existed ? IniFile.Load(path) : IniFile.CreateAnsi();

            // 总开关的现状：决定本次没动到的项是否沿用现存值
            var alreadyOn = existed && IsOn(ini.Get("PATCH", ExtraMaster));

            // 把这一文件里每一项都算出最终值，然后整段写回。
            // 本次没动到的项取「现存值 × 总开关」，避免被前端某一项改动拖乱。
            var extraSpecs = PatchSwitches.All.Where(s => s.File == PatchFile.Extra).ToList();
            // Every SwPatch switch gets a final value, not only the changed ones. Example: master
            // off, stored ShowCombatPower=1, change FastMount=1. The result is ShowCombatPower=0,
            // FastMount=1 and master=1, which matches what Read showed.
            var finals = new List<(PatchSpec Spec, string Value)>();
            foreach (var spec in extraSpecs)
            {
                string value;
                // Incoming values are reduced to "1" or "0" through IsOn.
                if (changes.TryGetValue(spec.Key, out var c))          value = IsOn(c) ? "1" : "0";
                else if (alreadyOn)                                    value = IsOn(ini.Get(spec.Section, spec.Key)) ? "1" : "0";
                else                                                   value = "0";
                finals.Add((spec, value));
            }

            // The master is on exactly when at least one switch ends up on, so turning off the
            // last switch also turns the master off.
            ini.Set("PATCH", ExtraMaster, finals.Any(v => v.Value == "1") ? "1" : "0");
            foreach (var (spec, value) in finals) ini.Set(spec.Section, spec.Key, value);

            if (ini.Dirty) { ini.Save(path); written.Add(ExtraIni); }
        }

        return written;
    }

    /// <summary>
    /// 保证 ijlxx.ini 里登录器必须的几项是对的，并在需要时补上链载行。文件不存在时不动它。
    /// 返回被改过的键。
    /// </summary>
    public static List<string> EnsureRequired(string clientRoot)
    {
        var changed = new List<string>();
        var path = Path.Combine(clientRoot, MainIni);
        if (!File.Exists(path)) return changed;

        var ini = IniFile.Load(path);
        foreach (var (key, value) in Required)
        {
            // Exact string comparison: any other stored form of the value is overwritten and
            // reported as changed.
            if (ini.Get("PATCH", key) == value) continue;
            ini.Set("PATCH", key, value);
            changed.Add(key);
        }

        // Both steps edit the same instance, so one save covers the required keys and the
        // chainload entries.
        changed.AddRange(EnsureChainload(ini, clientRoot));
        if (ini.Dirty) ini.Save(path);
        return changed;
    }

    /// <summary>
    /// 把放在根目录的增强模块登记到 PATCH 段，并把索引号写进 <c>Chainload</c>。
    /// 两个值一起动，否则模块可能存在却不会被加载。
    /// </summary>
    private static List<string> EnsureChainload(IniFile ini, string clientRoot)
    {
        var changed = new List<string>();

        // Index 0 stays null so the slot number equals the array index.
        var slots = new string[10]; // 槽位 1-9；Chainload 记最大的已用槽位号
        // A missing slot becomes "" and so counts as free.
        for (var i = 1; i <= 9; i++) slots[i] = (ini.Get("PATCH", i.ToString()) ?? "").Trim();

        var chainload = 0;
        foreach (var module in ChainModules)
        {
            // Modules absent from the root are skipped; their existing slot entries are left
            // untouched.
            if (!File.Exists(Path.Combine(clientRoot, module))) continue;

            // The search starts at 1 because slot 0 is null. Matching ignores case, so a module
            // already listed reuses its slot instead of taking a second one.
            var index = Array.FindIndex(slots, 1, s => s.Equals(module, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                // Takes the lowest-numbered free slot.
                index = Array.FindIndex(slots, 1, s => s.Length == 0);
                // The other module may still find its existing slot.
                if (index < 0) continue;           // 9 个槽位满了，放弃
                slots[index] = module;
                ini.Set("PATCH", index.ToString(), module);
                changed.Add(index.ToString());
            }
            // Existing slots count too. Example: modules in slots 2 and 5 give a chainload of 5.
            chainload = Math.Max(chainload, index);
        }

        // Chainload 只能往大了改：别人手工加的大编号不能被改小
        if (chainload > 0)
        {
            // A missing or non-numeric Chainload is treated as 0 and will be replaced.
            var current = int.TryParse(ini.Get("PATCH", "Chainload"), out var v) ? v : 0;
            if (current < chainload)
            {
                ini.Set("PATCH", "Chainload", chainload.ToString());
                changed.Add("Chainload");
            }
        }

        return changed;
    }

    // ------------------------------------------------------------- 工具
    /// <summary>把 ini 里取出来的原始值（0/1/数字/字符串）翻译成是否开启。</summary>
    public static bool IsOn(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return false;
        // Any nonzero integer is on, e.g. "2" or "-1". Other text is on only for "true" in any
        // case, so "yes" is off.
        return int.TryParse(raw.Trim(), out var n)
            ? n != 0
            : raw.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>去掉首尾一对引号（值不带引号时原样返回）。</summary>
    private static string Unquote(string value)
    {
        var v = value.Trim();
        // The value is trimmed first. Only a matching pair of quotes at both ends is removed; a
        // lone quote stays.
        return v.Length >= 2 && v[0] == '"' && v[^1] == '"' ? v[1..^1] : v;
    }

    /// <summary>入文件前加引号，值里的引号先去掉。</summary>
    private static string Quote(string value) => "\"" + value.Replace("\"", "") + "\"";
}
