/*
 * Byte-level tests for IniFile. Each writes a file into a temporary folder, loads, edits and saves
 * it, and then compares the exact bytes or text. This shows that the encoding, the newlines and
 * the untouched lines survive.
 */
using System.Text;
using WellaTia.Services;

namespace Program.Tests;

public class IniFileTests
{
    // "你好" in GBK: not UTF-8, and unchanged through any single-byte ANSI code page too.
    private static readonly byte[] Gbk = [0xC4, 0xE3, 0xBA, 0xC3];

    /// <summary>
    /// Joins raw byte arrays and ASCII strings into one buffer, so expected files can mix non-UTF-8
    /// bytes with plain text.
    /// </summary>
    private static byte[] Bytes(params object[] parts) =>
        parts.SelectMany(p => p as byte[] ?? Encoding.ASCII.GetBytes((string)p)).ToArray();

    [Fact]
    public void Ansi_file_stays_ansi()
    {
        using var dir = new TempDir();
        var path = dir.File("a.ini");
        File.WriteAllBytes(path, Bytes(";", Gbk, "\r\n[PATCH]\r\nName=", Gbk, "\r\nA=1\r\n"));

        var ini = IniFile.Load(path);
        // A lower-case section and key still find [PATCH] and A.
        ini.Set("patch", "a", "2");
        ini.Save(path);

        Assert.Equal(Bytes(";", Gbk, "\r\n[PATCH]\r\nName=", Gbk, "\r\nA=2\r\n"), File.ReadAllBytes(path));
    }

    [Fact]
    public void Utf8_bom_file_stays_utf8()
    {
        using var dir = new TempDir();
        var path = dir.File("u.ini");
        var utf8 = new UTF8Encoding(true);
        // The file uses LF only and has no final newline. Adding B therefore first terminates A's
        // line with LF and then appends B with LF.
        File.WriteAllText(path, "[SV_CN]\nName=\"耐久力\"\nA=1", utf8);

        var ini = IniFile.Load(path);
        Assert.Equal("\"耐久力\"", ini.Get("sv_cn", "NAME"));
        ini.Set("SV_CN", "A", "0");
        ini.Set("SV_CN", "B", "新");
        ini.Save(path);

        Assert.Equal(utf8.GetPreamble().Concat(Encoding.UTF8.GetBytes("[SV_CN]\nName=\"耐久力\"\nA=0\nB=新\n")), File.ReadAllBytes(path));
    }

    [Fact]
    public void Set_marks_dirty_only_on_real_change_and_adds_missing_entries()
    {
        using var dir = new TempDir();
        var path = dir.File("d.ini");
        // A keeps its spaces around '=', and Set with the same value leaves Dirty false. C sits
        // under [OTHER], so it isn't found in PATCH.
        File.WriteAllText(path, "[PATCH]\r\nA = 1\r\n\r\n[OTHER]\r\nC=3");

        var ini = IniFile.Load(path);
        ini.Set("PATCH", "A", "1");
        Assert.False(ini.Dirty);
        Assert.Null(ini.Get("PATCH", "C"));
        Assert.Null(ini.Get("NEW", "K"));

        ini.Set("PATCH", "B", "2");
        ini.Set("NEW", "K", "v");
        Assert.True(ini.Dirty);
        ini.Save(path);
        // B lands before the blank line, and [NEW] follows C=3 once that line gets a CRLF.
        Assert.Equal("[PATCH]\r\nA = 1\r\nB=2\r\n\r\n[OTHER]\r\nC=3\r\n[NEW]\r\nK=v\r\n", File.ReadAllText(path));
    }
}
