/*
 * Fetches news titles in a chosen language from the site's two news list pages and maps each
 * /news/ link path to its title. FetchAsync starts both page requests at once and waits for both.
 * It then scans each page's anchor cards with Article and takes the first Title match inside each
 * card. FetchPageAsync turns network failures, timeouts and pages whose data-locale differs from
 * the requested language into an empty string, so one bad page only loses its own titles.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace JaldaRo;

/// <summary>
/// 从神灵官网取新闻的多语言标题。
/// 每条卡片都是一个链接，标题位于 b-feature__title 或 b-row__title 中。
/// 官网按语言提供不同文案，语言由请求头 Accept-Language 决定。
///
/// 新闻列表分两页：/news 与 /news?page=2，两页同时拉取，
/// 按 href 建立"新闻路径 → 当前语言标题"的映射。
/// </summary>
internal static class LocalizedNews
{
    /// <summary>
    /// One client is shared by all calls; its 8-second timeout surfaces as an
    /// OperationCanceledException, which FetchPageAsync treats as an empty page.
    /// </summary>
    private static readonly HttpClient Client = new(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(8) };

    // 每个指向 /news/ 的链接是一张卡片，内容取到闭合 </a> 为止。
    // RegexOptions.Singleline：卡片内容可以跨行。
    private static readonly Regex Article = new("<a\\b[^>]*href=\"(?<path>/news/[^\"?#]+)\"[^>]*>(?<content>.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// The backreference makes the closing tag match the opening h2 or span. Because the title must
    /// be [^&lt;]+, a title that holds nested markup is skipped.
    /// </summary>
    private static readonly Regex Title = new("<(?<tag>h2|span)\\b[^>]*class=\"[^\"]*\\bb-(?:feature|row)__title\\b[^\"]*\"[^>]*>(?<title>[^<]+)</\\k<tag>>", RegexOptions.IgnoreCase);

    internal static async Task<Dictionary<string, string>> FetchAsync(Uri site, string language, CancellationToken token)
    {
        // 只请求这四种语言，其余一律请求英文。
        string locale = language switch { "zh" => "zh-CN", "ja" => "ja-JP", "ko" => "ko-KR", _ => "en-US" };
        Task<string> first = FetchPageAsync(new Uri(site, "/news"), language, locale, token);
        Task<string> second = FetchPageAsync(new Uri(site, "/news?page=2"), language, locale, token);
        await Task.WhenAll(first, second).ConfigureAwait(false);

        var titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // First yields page one and then page two, so with TryAdd a path that appears on both
        // pages keeps its page-one title.
        foreach (string page in await First(first).ConfigureAwait(false))
        foreach (Match match in Article.Matches(page))
        {
            Match title = Title.Match(match.Groups["content"].Value);
            if (title.Success)
            {
                string path = match.Groups["path"].Value;
                string text = WebUtility.HtmlDecode(title.Groups["title"].Value).Trim();
                // 同一 href 只保留首篇。
                titles.TryAdd(path, text);
            }
        }

        async Task<IEnumerable<string>> First(Task<string> task)
        {
            string a = await task.ConfigureAwait(false);
            string b = await second.ConfigureAwait(false);
            return [a, b];
        }

        return titles;
    }

    private static async Task<string> FetchPageAsync(Uri uri, string language, string locale, CancellationToken token)
    {
        try
        {
            using HttpRequestMessage request = new(HttpMethod.Get, uri);
            // 按所选语言请求页面；<html> 上的 data-locale 与所请求语言不符时当作没有结果。
            request.Headers.AcceptLanguage.ParseAdd(locale);
            request.Headers.Accept.ParseAdd("text/html");
            using HttpResponseMessage response = await Client.SendAsync(request, token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            string html = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            string actual = Regex.Match(html, "<html\\b[^>]*\\bdata-locale=\"(?<locale>[^\"]+)\"").Groups["locale"].Value;
            // This is an exact, case-sensitive comparison with the language code (for example zh),
            // not with the Accept-Language value such as zh-CN.
            return actual == language ? html : "";
        }
        catch (HttpRequestException)
        {
            return "";
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        {
            // Reached only when the client timeout fires; cancellation through the caller's token
            // is rethrown.
            return "";
        }
    }
}
