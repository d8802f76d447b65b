/*
 * Fetches an optional JSON bulletin from the site's api/launcher endpoint and deserializes it into
 * Feed. Link resolves article and link values against the site root.
 */
using System.Net.Http;
using System.Text.Json;

namespace JaldaRo;

/// <summary>Reads the optional site bulletin for the installer's completion screen.</summary>
internal static class InstallerNews
{
    internal static readonly Uri Site = new("https://www.game-site.example/");
    /// <summary>
    /// One shared client serves all fetches, with an 8-second timeout, cookies disabled and any
    /// supported compression decoded.
    /// </summary>
    private static readonly HttpClient Client = new(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.All, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(8) };
    /// <summary>
    /// Web defaults match camelCase JSON names case-insensitively, so "news" fills News.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Returns null for HTTP errors, malformed JSON, a timeout or a literal null body. Cancellation
    /// requested through token still propagates to the caller.
    /// </summary>
    internal static async Task<Feed?> FetchAsync(CancellationToken token)
    {
        try
        {
            using var response = await Client.GetAsync(new Uri(Site, "api/launcher"), token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            using var stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
            return await JsonSerializer.DeserializeAsync<Feed>(stream, Json, token).ConfigureAwait(false);
        }
        catch (HttpRequestException) { return null; }
        catch (JsonException) { return null; }
        catch (OperationCanceledException) when (!token.IsCancellationRequested) { return null; }
    }

    /// <summary>
    /// Relative values resolve against Site, so "news/1" becomes a link under the site root.
    /// Absolute values stay as given, but any scheme other than http or https yields null.
    /// </summary>
    internal static Uri? Link(string? value)
        => !string.IsNullOrWhiteSpace(value) && Uri.TryCreate(Site, value, out var uri) && uri.Scheme is "https" or "http" ? uri : null;
    internal sealed record Article(string? Title, string? Href, string? Category, bool Pinned, string? PublishedAt);
    /// <summary>
    /// Both members are nullable because the feed may omit either field.
    /// </summary>
    internal sealed record Feed(Article[]? News, Dictionary<string, string>? Links);
}
