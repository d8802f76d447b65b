/*
 * Holds an ini file as a list of raw lines, so a Load, some Sets and a Save reproduce every
 * untouched byte. Load chooses the encoding from a UTF-8 BOM. The constructor splits on '\n',
 * keeping each terminator, and infers the newline style to use for added lines. Get and Set find
 * keys by scanning section headers top down, and Save writes the preamble followed by the joined
 * lines.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace WellaTia.Services;

/// <summary>
/// 保留原样的 ini 读写：只改 <see cref="Set"/> 碰到的那一行，其余行、注释、换行和文件编码一字不动。
/// 带 UTF-8 BOM 的文件按 UTF-8 读写，其余按系统 ANSI 代码页。
/// </summary>
internal sealed class IniFile
{
    /// <summary>
    /// This encoding both detects the BOM on load and, kept as the file's encoding, writes it back
    /// through GetPreamble on Save.
    /// </summary>
    private static readonly UTF8Encoding Utf8Bom = new(encoderShouldEmitUTF8Identifier: true);

    /// <summary>每一项是一行原文，行尾换行符也留在里面。</summary>
    private readonly List<string> _lines;
    private readonly Encoding _encoding;
    private readonly string _newLine;

    private IniFile(string text, Encoding encoding)
    {
        _encoding = encoding;
        // Added lines use CRLF if any CRLF appears or if the text has no newline at all; otherwise
        // they use LF. For example, "a\nb" gives LF.
        _newLine = text.Contains("\r\n") || !text.Contains('\n') ? "\r\n" : "\n";
        _lines = [];
        var start = 0;
        while (start < text.Length)
        {
            var end = text.IndexOf('\n', start);
            // Each slice keeps its '\n', and only the last one may lack it. Empty text gives no
            // lines.
            end = end < 0 ? text.Length : end + 1;
            _lines.Add(text[start..end]);
            start = end;
        }
    }

    /// <summary>Set 真的改动了文本时为 true。</summary>
    public bool Dirty { get; private set; }

    public static IniFile Load(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var bom = Utf8Bom.GetPreamble();
        // Decoding starts after the BOM, so the text never holds U+FEFF. Save adds the BOM back
        // from the preamble.
        if (bytes.AsSpan().StartsWith(bom)) return new IniFile(Utf8Bom.GetString(bytes, bom.Length, bytes.Length - bom.Length), Utf8Bom);
        var ansi = Ansi();
        // Any file without a BOM is treated as ANSI, including UTF-8 that has no BOM.
        return new IniFile(ansi.GetString(bytes), ansi);
    }

    /// <summary>一个空的 ANSI 文件，给还不存在的 ini 用。</summary>
    public static IniFile CreateAnsi() => new("", Ansi());

    /// <summary>取值（首尾空白去掉）；节或键不存在时为 null。节名、键名不分大小写。</summary>
    public string? Get(string section, string key)
    {
        var index = FindKey(section, key);
        return index < 0 ? null : ValueOf(_lines[index]);
    }

    /// <summary>改现有的行；没有这一键时加在节末尾，没有这一节时在文件末尾加上。</summary>
    public void Set(string section, string key, string value)
    {
        var index = FindKey(section, key);
        if (index >= 0)
        {
            var line = _lines[index];
            var body = line.TrimEnd('\r', '\n');
            // 等号后原有的空白留着，值相同时这一行就一字不变。
            var rest = body[(body.IndexOf('=') + 1)..];
            // For the line "A = 1\r\n" and value 2: body is "A = 1" and rest is " 1". Joining "A
            // =", " ", "2" and "\r\n" gives "A = 2\r\n".
            var updated = body[..^rest.Length] + rest[..^rest.TrimStart().Length] + value + line[body.Length..];
            // If the text is unchanged, the method returns before Dirty is set.
            if (updated == line) return;
            _lines[index] = updated;
            Dirty = true;
            return;
        }

        // New entries have no spaces around '=' and use the file's own newline.
        var entry = key + "=" + value + _newLine;
        var header = FindSection(section);
        if (header < 0)
        {
            // Terminates the current last line before the header is appended. In an empty file the
            // index is -1 and nothing changes.
            EndLastLine(_lines.Count - 1);
            _lines.Add("[" + section + "]" + _newLine);
            _lines.Add(entry);
        }
        else
        {
            // 插在本节最后一个非空行之后，节与节之间的空行留在原处。
            var last = header;
            // The scan stops at the next header, and blank lines don't move last. For "[A]",
            // "k=1", a blank line, then "[B]", the new key goes right after k=1.
            for (var i = header + 1; i < _lines.Count && SectionName(_lines[i]) is null; i++)
                if (_lines[i].Trim().Length > 0) last = i;
            EndLastLine(last);
            _lines.Insert(last + 1, entry);
        }
        Dirty = true;
    }

    public void Save(string path)
    {
        // The ANSI encoding has an empty preamble, so only UTF-8 files get a BOM back.
        var bytes = _encoding.GetPreamble().Concat(_encoding.GetBytes(string.Concat(_lines))).ToArray();
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>Windows 上是系统 ANSI 代码页；别的系统没有这一概念，用当前区域的 ANSI 代码页。</summary>
    private static Encoding Ansi()
    {
        // Registering the provider makes code pages available on .NET. Code page 0 asks the
        // provider for the system default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return CodePagesEncodingProvider.Instance.GetEncoding(0)
            ?? Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
    }

    /// <summary>给没有换行结尾的行补上换行，后面才能接新行。</summary>
    private void EndLastLine(int index)
    {
        if (index >= 0 && !_lines[index].EndsWith('\n')) _lines[index] += _newLine;
    }

    /// <summary>
    /// Header names are compared trimmed and ignoring case, so "[ patch ]" matches "PATCH". The
    /// first such header wins.
    /// </summary>
    private int FindSection(string section) =>
        _lines.FindIndex(l => string.Equals(SectionName(l), section.Trim(), StringComparison.OrdinalIgnoreCase));

    private int FindKey(string section, string key)
    {
        string? current = null;
        for (var i = 0; i < _lines.Count; i++)
        {
            // Lines before any header have a null current section and never match.
            if (SectionName(_lines[i]) is { } name) { current = name; continue; }
            // Only the first match is returned, so a repeated key later in the section is neither
            // read nor changed.
            if (string.Equals(current, section.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(KeyOf(_lines[i]), key.Trim(), StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    private static string? SectionName(string line)
    {
        var t = line.Trim();
        // " [PATCH] " gives "PATCH", and "[]" gives an empty name.
        return t.Length >= 2 && t[0] == '[' && t[^1] == ']' ? t[1..^1].Trim() : null;
    }

    private static string? KeyOf(string line)
    {
        var t = line.TrimStart();
        var eq = t.IndexOf('=');
        // eq of -1 means there is no '=' and eq of 0 means the line starts with '='. Neither of
        // those, nor a line starting with ';' or '#', has a key.
        return eq <= 0 || t[0] is ';' or '#' ? null : t[..eq].Trim();
    }

    /// <summary>
    /// The value is everything after the first '=', trimmed, so any surrounding quotes stay part of
    /// it.
    /// </summary>
    private static string ValueOf(string line) => line[(line.IndexOf('=') + 1)..].Trim();
}
