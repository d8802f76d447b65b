/*
 * Tests installer helpers: localized news titles fetched from a local test site, link resolution,
 * and the choice of installer language from a saved code or the UI culture.
 */
using System.Globalization;
using System.Text;
using JaldaRo;

namespace Program.Tests;

public class InstallerNewsTests
{
    [Fact]
    public async Task LocalizedNews_maps_paths_to_titles_of_the_language()
    {
        using var site = new TestSite();
        // The page declares ja. It holds a feature title, an entity-escaped row title, and a
        // repeated path whose first title should win.
        site.Files["/news"] = Encoding.UTF8.GetBytes("""
            <html lang="ja" data-locale="ja"><body>
            <a class="b-feature" href="/news/1"><h2 class="b-feature__title">一つ目</h2></a>
            <a href="/news/2"><span class="b-row__title">二つ目 &amp; 続き</span></a>
            <a href="/news/1"><span class="b-row__title">重複</span></a>
            </body></html>
            """);
        // Page 2 is expected to be read as well. Its padded title comes back trimmed, and a path
        // already seen keeps its page-1 title.
        site.Files["/news?page=2"] = Encoding.UTF8.GetBytes("""
            <html data-locale="ja"><a href="/news/3"><span class="b-row__title"> 三つ目 </span></a>
            <a href="/news/2"><span class="b-row__title">後の重複</span></a></html>
            """);

        var titles = await LocalizedNews.FetchAsync(site.Root, "ja", CancellationToken.None);

        Assert.Equal(new Dictionary<string, string> { ["/news/1"] = "一つ目", ["/news/2"] = "二つ目 & 続き", ["/news/3"] = "三つ目" }, titles);
        // Asking for ko against these ja pages expects an empty map.
        Assert.Empty(await LocalizedNews.FetchAsync(site.Root, "ko", CancellationToken.None));
    }

    [Fact]
    public void Link_resolves_against_the_site_and_rejects_other_schemes()
    {
        // Relative paths resolve against InstallerNews.Site and other http hosts pass through.
        // Blank, null, script and ftp links give null.
        Assert.Equal(new Uri(InstallerNews.Site, "/news/7"), InstallerNews.Link("/news/7"));
        Assert.Equal(new Uri("http://other.example/a"), InstallerNews.Link("http://other.example/a"));
        Assert.Null(InstallerNews.Link(" "));
        Assert.Null(InstallerNews.Link(null));
        Assert.Null(InstallerNews.Link("javascript:alert(1)"));
        Assert.Null(InstallerNews.Link("ftp://files.example/a"));
    }
}

public class InstallerLanguageTests
{
    [Fact]
    public void Saved_known_code_wins_over_the_culture()
    {
        // The UI culture is process state, so it is restored in the finally block.
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            var korean = InstallerLanguage.Options.Single(o => o.Code == "ko");
            InstallerLanguage.Save(korean);
            Assert.Same(korean, InstallerLanguage.Load());

            // An unknown saved code is ignored, and the ja-JP culture picks ja.
            InstallerLanguage.Save(korean with { Code = "xx" });
            Assert.Equal("ja", InstallerLanguage.Load().Code);

            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            // With a French culture and no usable saved code, the first option is chosen.
            Assert.Same(InstallerLanguage.Options[0], InstallerLanguage.Load());
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
