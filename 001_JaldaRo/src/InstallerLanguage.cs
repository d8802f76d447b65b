/*
 * Supplies four fixed wording sets and remembers the chosen one. The choice is stored as a
 * language code in a text file under local application data. Load prefers a remembered code that
 * matches an option, then the UI culture's two-letter code, and finally the first option. Save
 * writes the code back. Both methods swallow I/O and access errors, so language choice never
 * blocks the installer.
 */
using System.Globalization;
using System.IO;

namespace JaldaRo;

/// <summary>Holds one complete, immutable wording set for an installer language.</summary>
internal sealed record LanguageOption(string Code, string Name, string[] Labels)
{
    /// <summary>
    /// The TextKey value's integer is used as an index, so each Labels array must list its strings
    /// in TextKey order. A shorter array makes the indexer throw.
    /// </summary>
    internal string this[TextKey key] => Labels[(int)key];
}

/// <summary>Persists only the chosen interface language, never gameplay state.</summary>
internal static class InstallerLanguage
{
    /// <summary>
    /// Options[0] is the fallback when no code matches. The label containing {0} is a format string
    /// that receives the failure detail.
    /// </summary>
    internal static readonly LanguageOption[] Options =
    {
        new("zh", "简体中文", ["神灵洛奇安装","神灵洛奇安装预览","完整客户端安装","选择安装路径。","浏览…","安装神灵洛奇","安装目录","选择安装目录","请选择或输入完整的安装路径。","正在准备安装…","正在安装神灵洛奇","正在复制客户端文件…","安装完成","创建登陆器的桌面快捷方式","开启神灵洛奇","账号注册","安装完成","无法执行完成选项。{0}","界面语言","最小化","关闭","暂停背景音乐","播放背景音乐","背景音乐无法播放"]),
        new("en", "English", ["Elvavo Mabinogi Setup","Elvavo Mabinogi Setup Preview","Install the full client","Choose where to install the client.","Browse…","Install Elvavo Mabinogi","Installation folder","Choose an installation folder","Enter or select an absolute installation path.","Preparing installation…","Installing Elvavo Mabinogi","Copying client files…","Installation complete","Create a desktop shortcut for the launcher","Open Elvavo Mabinogi","Register account","Finish","Unable to complete the selected actions. {0}","Interface language","Minimize","Close","Pause background music","Play background music","Background music is unavailable"]),
        new("ja", "日本語", ["神霊マビノギ セットアップ","神霊マビノギ セットアップ プレビュー","クライアントのインストール","インストール先を選択してください。","参照…","神霊マビノギをインストール","インストール先","インストール先を選択","インストール先の絶対パスを入力するか選択してください。","インストールを準備中…","インストール中","クライアントファイルをコピー中…","インストール完了","ランチャーのデスクトップショートカットを作成","神霊マビノギを起動","アカウント登録","完了","選択した操作を実行できません。{0}","表示言語","最小化","閉じる","BGMを一時停止","BGMを再生","BGMを再生できません"]),
        new("ko", "한국어", ["신령 마비노기 설치","신령 마비노기 설치 미리 보기","전체 클라이언트 설치","클라이언트를 설치할 위치를 선택하세요.","찾아보기…","신령 마비노기 설치","설치 폴더","설치 폴더 선택","설치할 절대 경로를 입력하거나 선택하세요.","설치를 준비하는 중…","신령 마비노기 설치 중","클라이언트 파일을 복사하는 중…","설치 완료","런처 바탕 화면 바로 가기 만들기","신령 마비노기 실행","계정 등록","완료","선택한 작업을 완료하지 못했습니다. {0}","인터페이스 언어","최소화","닫기","배경 음악 일시 정지","배경 음악 재생","배경 음악을 재생할 수 없습니다"])
    };
    /// <summary>
    /// The path is recomputed on each access and ends in JaldaRo\language.txt under local
    /// application data.
    /// </summary>
    private static string Preference => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaldaRo", "language.txt");
    internal static LanguageOption Load()
    {
        // For example, a Japanese UI yields "ja" and picks that option. A German UI yields "de",
        // which matches nothing and falls back to Options[0].
        var code = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Trimming tolerates a trailing newline. An unknown or unreadable stored code leaves the
        // culture code in place.
        try { if (File.Exists(Preference)) { var remembered = File.ReadAllText(Preference).Trim(); if (Options.Any(option => option.Code == remembered)) code = remembered; } } catch (IOException) { } catch (UnauthorizedAccessException) { }
        return Options.FirstOrDefault(option => option.Code == code) ?? Options[0];
    }
    /// <summary>
    /// The folder is created first because WriteAllText does not create directories. A failed write
    /// only means the choice is forgotten next launch.
    /// </summary>
    internal static void Save(LanguageOption option) { try { var preference = Preference; Directory.CreateDirectory(Path.GetDirectoryName(preference)!); File.WriteAllText(preference, option.Code); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
}
