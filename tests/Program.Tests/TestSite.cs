using System.Net;
using System.Net.Sockets;

namespace Program.Tests;

/// <summary>The official site for a test: an HttpListener on 127.0.0.1 serving what the test put in <see cref="Files"/>.</summary>
internal sealed class TestSite : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly TaskCompletionSource _closed = new();

    /// <summary>Path and query → body; anything else is 404.</summary>
    public Dictionary<string, byte[]> Files { get; } = [];

    /// <summary>Paths whose body stops after its first half until the site is disposed.</summary>
    public HashSet<string> Stalled { get; } = [];

    public Uri Root { get; } = new($"http://127.0.0.1:{FreePort()}/");

    public TestSite()
    {
        _listener.Prefixes.Add(Root.AbsoluteUri);
        _listener.Start();
        _ = ServeAsync();
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            using var response = context.Response;
            if (Files.TryGetValue(context.Request.Url!.PathAndQuery, out var body))
            {
                response.ContentLength64 = body.Length;
                if (Stalled.Contains(context.Request.Url.PathAndQuery))
                {
                    await response.OutputStream.WriteAsync(body.AsMemory(0, body.Length / 2));
                    await response.OutputStream.FlushAsync();
                    await _closed.Task;
                    return;
                }
                await response.OutputStream.WriteAsync(body);
            }
            else response.StatusCode = 404;
        }
    }

    public void Dispose()
    {
        _closed.TrySetResult();
        _listener.Close();
    }
}
