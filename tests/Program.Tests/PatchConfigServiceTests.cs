/*
 * Tests PatchConfigService against real files in temporary folders. They cover Write and Read on
 * the main ini, the SwPatch ini and its master switch, EnsureRequired's required keys and chain
 * slots, and Probe's list of missing client files. Files are written as Latin-1 and split on CRLF,
 * so byte-level changes show up as differences between lines.
 */
using System.Text;
using WellaTia.Services;

namespace Program.Tests;

public class PatchConfigServiceTests
{
    /// <summary>
    /// The sample has a comment, a spaced key, a blank line and a quoted value in a second section.
    /// Splitting on CRLF yields ten parts, the last being the empty string after the final CRLF.
    /// </summary>
    private const string MainIni =
        "; patch settings\r\n" +
        "[PATCH]\r\n" +
        "Server=1\r\n" +
        "ModifyZoomIndoor=0\r\n" +
        "ModifyZoomMax = 2000\r\n" +
        "; keep this comment\r\n" +
        "\r\n" +
        "[SV_CN]\r\n" +
        "CombatScriptBoss=\"Boss \"\r\n";

    /// <summary>
    /// Latin-1 maps each byte to one char, so comparing the strings compares the bytes.
    /// </summary>
    private static string[] Lines(string path) => File.ReadAllText(path, Encoding.Latin1).Split("\r\n");

    [Fact]
    public void Written_values_read_back_and_untouched_lines_stay_byte_for_byte()
    {
        using var dir = new TempDir();
        File.WriteAllText(dir.File(PatchConfigService.MainIni), MainIni, Encoding.Latin1);
        var before = Lines(dir.File(PatchConfigService.MainIni));

        // The three keys span [PATCH] and [SV_CN], yet only the main file is reported as written.
        var written = PatchConfigService.Write(dir.Path, new Dictionary<string, string>
        {
            ["ModifyZoomIndoor"] = "1", ["ModifyZoomMax"] = "3000", ["CombatScriptBoss"] = "Big one",
        });

        Assert.Equal([PatchConfigService.MainIni], written);
        var after = Lines(dir.File(PatchConfigService.MainIni));
        Assert.Equal(before.Length, after.Length);
        Assert.Equal("ModifyZoomIndoor=1", after[3]);
        Assert.Equal("ModifyZoomMax = 3000", after[4]);
        // The quotes around CombatScriptBoss are kept on write, but Read returns the value without
        // them.
        Assert.Equal("CombatScriptBoss=\"Big one\"", after[8]);
        // Comparing every other index shows the comments, the blank line, the other keys and the
        // trailing part stay byte for byte.
        foreach (var i in new[] { 0, 1, 2, 5, 6, 7, 9 }) Assert.Equal(before[i], after[i]);

        var read = PatchConfigService.Read(dir.Path);
        Assert.Equal("1", read["ModifyZoomIndoor"]);
        Assert.Equal("3000", read["ModifyZoomMax"]);
        Assert.Equal("Big one", read["CombatScriptBoss"]);
        // A known key absent from the file reads as an empty string, not as a missing entry.
        Assert.Equal("", read["EnableFSAA"]);
    }

    [Fact]
    public void SwPatch_file_is_made_and_its_master_follows_the_switches()
    {
        using var dir = new TempDir();
        var extra = dir.File(PatchConfigService.ExtraIni);

        // SwPatch-only changes need neither ijlxx.ini nor an existing SwPatch.ini.
        Assert.Equal([PatchConfigService.ExtraIni], PatchConfigService.Write(dir.Path, new Dictionary<string, string> { ["FastMount"] = "1" }));
        var ini = IniFile.Load(extra);
        Assert.Equal("1", ini.Get("PATCH", "EnableHsPatch"));
        Assert.Equal("1", ini.Get("PATCH", "FastMount"));
        Assert.Equal("0", ini.Get("PATCH", "ShowCombatPower"));

        // A later write of a different switch keeps FastMount on.
        PatchConfigService.Write(dir.Path, new Dictionary<string, string> { ["ShowCombatPower"] = "1" });
        Assert.Equal("1", PatchConfigService.Read(dir.Path)["FastMount"]);

        // With every SwPatch switch off, the master is turned off as well.
        PatchConfigService.Write(dir.Path, new Dictionary<string, string> { ["FastMount"] = "0", ["ShowCombatPower"] = "0" });
        Assert.Equal("0", IniFile.Load(extra).Get("PATCH", "EnableHsPatch"));
    }

    [Fact]
    public void Main_key_without_main_ini_throws()
    {
        using var dir = new TempDir();
        // A key that belongs to the main ini needs that file to exist already; Write doesn't
        // create it.
        Assert.Throws<FileNotFoundException>(() =>
            PatchConfigService.Write(dir.Path, new Dictionary<string, string> { ["EnableFSAA"] = "1" }));
    }

    [Fact]
    public void SwPatch_switches_read_off_while_the_master_is_off()
    {
        using var dir = new TempDir();
        // While EnableHsPatch is 0, FastMount reads 0 even though the file says 1.
        File.WriteAllText(dir.File(PatchConfigService.ExtraIni), "[PATCH]\r\nEnableHsPatch=0\r\nFastMount=1\r\n");
        Assert.Equal("0", PatchConfigService.Read(dir.Path)["FastMount"]);

        File.WriteAllText(dir.File(PatchConfigService.ExtraIni), "[PATCH]\r\nEnableHsPatch=1\r\nFastMount=1\r\n");
        Assert.Equal("1", PatchConfigService.Read(dir.Path)["FastMount"]);
        // A switch absent from SwPatch.ini reads as 0 rather than empty.
        Assert.Equal("0", PatchConfigService.Read(dir.Path)["ShowCombatPower"]);
    }

    [Fact]
    public void EnsureRequired_corrects_required_keys_and_registers_chain_modules()
    {
        using var dir = new TempDir();
        var path = dir.File(PatchConfigService.MainIni);
        // Server starts with the wrong value, slot 1 holds another dll, and slot 3 already names
        // the login module in a different case.
        File.WriteAllText(path, "[PATCH]\r\nServer=0\r\nUseDataFolder=1\r\nBlockEndingAds=1\r\nDisableLazyPatch=0\r\n1=other.dll\r\n3=LOGIN_BACKGROUND_FIT.dll\r\n");
        // Only module dlls present on disk are registered, and the existing slot-3 name matches
        // despite its case.
        File.WriteAllText(dir.File("ime_candidate_fix.dll"), "");
        File.WriteAllText(dir.File("login_background_fit.dll"), "");

        var changed = PatchConfigService.EnsureRequired(dir.Path);

        // ime takes the lowest free slot (2); login keeps slot 3, so Chainload becomes 3.
        Assert.Equal(["Server", "2", "Chainload"], changed);
        var ini = IniFile.Load(path);
        Assert.Equal("1", ini.Get("PATCH", "Server"));
        Assert.Equal("ime_candidate_fix.dll", ini.Get("PATCH", "2"));
        Assert.Equal("LOGIN_BACKGROUND_FIT.dll", ini.Get("PATCH", "3"));
        Assert.Equal("3", ini.Get("PATCH", "Chainload"));
        // A second run finds nothing to fix and returns an empty list.
        Assert.Empty(PatchConfigService.EnsureRequired(dir.Path));

        // A larger Chainload set by hand is never lowered.
        ini.Set("PATCH", "Chainload", "7");
        ini.Save(path);
        Assert.Empty(PatchConfigService.EnsureRequired(dir.Path));
        Assert.Equal("7", IniFile.Load(path).Get("PATCH", "Chainload"));
    }

    [Fact]
    public void Probe_reports_missing_main_files()
    {
        // An empty root is never ready.
        Assert.False(PatchConfigService.Probe("").MainReady);
        var gone = PatchConfigService.Probe(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        // Missing files are listed in this fixed order, and the partial case below keeps the same
        // order.
        Assert.Equal(["Client.exe", "ijl11.dll", "ijlxx.ini", "ijlxx.dat"], gone.Missing());

        using var dir = new TempDir();
        File.WriteAllText(dir.File("Client.exe"), "");
        File.WriteAllText(dir.File("ijlxx.ini"), "");
        var state = PatchConfigService.Probe(dir.Path);
        Assert.False(state.MainReady);
        Assert.Equal(["ijl11.dll", "ijlxx.dat"], state.Missing());

        File.WriteAllText(dir.File("ijl11.dll"), "");
        File.WriteAllText(dir.File("ijlxx.dat"), "");
        Assert.True(PatchConfigService.Probe(dir.Path).MainReady);
        Assert.Empty(PatchConfigService.Probe(dir.Path).Missing());
    }
}
