/*
 * Exercises I18n and PatchTexts through the process-wide language, setting it back to zh at the
 * end of each test so later tests start from Chinese.
 */
using System.Reflection;
using WellaTia.Services;

namespace Program.Tests;

public class I18nTests
{
    [Fact]
    public void Lookup_falls_back_and_formats()
    {
        I18n.Set("fr");
        // Unknown codes, including an upper-case EN, leave the language at zh.
        Assert.Equal("zh", I18n.Lang);
        I18n.Set("EN");
        Assert.Equal("zh", I18n.Lang);

        // A key only the Chinese table has shows in Chinese under English.
        var zh = (Dictionary<string, string>)typeof(I18n).GetField("Zh", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        zh["test_only_zh"] = "只有中文";
        I18n.Set("en");
        Assert.Equal("只有中文", I18n.T("test_only_zh"));
        Assert.Equal("Cancel", I18n.T("set_cancel"));

        // T echoes a missing key back, while Find reports null.
        Assert.Equal("no_such_key", I18n.T("no_such_key"));
        Assert.Null(I18n.Find("no_such_key"));
        // Only the first 15 characters are compared, so the rest of the formatted message can
        // change without breaking this test.
        Assert.Equal("Up to 4 clients", I18n.T("run_ok", 4, 1, 3)[..15]);
        I18n.Set("zh");
    }
}

public class PatchTextsTests
{
    /// <summary>
    /// Single throws if the key is absent or listed twice, so a renamed switch fails here loudly.
    /// </summary>
    private static PatchSpec Spec(string key) => PatchSwitches.All.Single(s => s.Key == key);

    [Fact]
    public void OptionLabel_fallback_order()
    {
        I18n.Set("en");
        Assert.Equal("No change", PatchTexts.OptionLabel(Spec("RangedAttackSwap"), 0));    // own label before "Off"
        Assert.Equal("Off", PatchTexts.OptionLabel(Spec("TargetFix"), 0));                // 0 before the template
        Assert.Equal("Off", PatchTexts.OptionLabel(Spec("SetSkyTime"), 0));
        Assert.Equal("Fixed at 7:00", PatchTexts.OptionLabel(Spec("SetSkyTime"), 7));     // template
        Assert.StartsWith("Brighten", PatchTexts.OptionLabel(Spec("SetSkyTime"), 25));    // own label before template
        Assert.Equal("Both", PatchTexts.OptionLabel(Spec("TargetFix"), 3));               // last of 0..3
        // A spec with no texts of its own falls back to the plain number, whether its options are
        // 0..3 or not.
        var plain = new PatchSpec("Plain", "other", SwitchKind.Choice) { Options = [0, 1, 2, 3] };
        Assert.Equal("2", PatchTexts.OptionLabel(plain, 2));
        Assert.Equal("5", PatchTexts.OptionLabel(plain with { Options = [0, 5] }, 5));
        I18n.Set("zh");
    }
}
