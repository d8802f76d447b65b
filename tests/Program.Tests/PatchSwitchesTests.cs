/*
 * Checks PatchSwitches.TryNormalize against real entries of PatchSwitches.All, with one group of
 * assertions per kind of switch. A null result means the input was rejected, while a fallback or
 * clamped value means it was accepted after adjustment.
 */
using WellaTia.Services;

namespace Program.Tests;

public class PatchSwitchesTests
{
    /// <summary>
    /// Single throws if the key is absent or listed twice, so a renamed switch fails the test
    /// loudly.
    /// </summary>
    private static PatchSpec Spec(string key) => PatchSwitches.All.Single(s => s.Key == key);

    /// <summary>
    /// Maps a false return to null, which keeps a rejection apart from an accepted fallback string.
    /// </summary>
    private static string? Normalize(string key, string input) =>
        PatchSwitches.TryNormalize(Spec(key), input, out var value) ? value : null;

    [Fact]
    public void TryNormalize_follows_each_kind()
    {
        // Toggle: anything on becomes "1".
        Assert.Equal("1", Normalize("EnableFSAA", " true "));
        Assert.Equal("0", Normalize("EnableFSAA", "yes"));
        // Choice: listed values only.
        Assert.Equal("21004", Normalize("RangedAttackSwap", " 21004"));
        Assert.Null(Normalize("RangedAttackSwap", "21003"));
        Assert.Null(Normalize("TargetFix", "x"));
        // Number: clamped, with 0 kept only where AllowZero.
        Assert.Equal("30000", Normalize("ModifyExtendSight", "50000"));
        // 5 is raised to the lower bound 10000, as 50000 was cut to the upper bound 30000.
        Assert.Equal("10000", Normalize("ModifyExtendSight", "5"));
        Assert.Equal("0", Normalize("ModifyExtendSight", "0"));
        Assert.Equal("1500", Normalize("ModifyZoomMax", "0"));
        // Unparsable text is rejected outright rather than replaced by a fallback, unlike blank
        // text for a Text switch below.
        Assert.Null(Normalize("ModifyZoomMax", "far"));
        // Text: quotes and line breaks dropped; blank or missing MustContain falls back.
        Assert.Equal("Big one", Normalize("CombatScriptBoss", "\"Big\r\n one\""));
        Assert.Equal(Spec("CombatScriptBoss").Fallback, Normalize("CombatScriptBoss", "  "));
        Assert.Equal("{0}/{1}", Normalize("ShowTrueDurabilityFormat", "{0}/{1}"));
        Assert.Equal(Spec("ShowTrueDurabilityFormat").Fallback, Normalize("ShowTrueDurabilityFormat", "no placeholder"));
    }
}
