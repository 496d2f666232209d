using System.Net;
using System.Net.Sockets;
using App.Archives;
using App.Launcher;
using App.Strings;
using Xunit;

namespace App.Core.Tests;

/// <summary>
/// The catalog and news jobs, with the gateway on and pointed at a local listener.
/// </summary>
public sealed class GatewayTests : IDisposable
{
    private readonly HttpListener _gateway = new();
    private readonly LauncherSettings _settings = new();

    public GatewayTests()
    {
        int port = FreePort();
        _gateway.Prefixes.Add($"http://127.0.0.1:{port}/");
        _gateway.Start();
        Environment.SetEnvironmentVariable("GATEWAY_ADDRESS", $"127.0.0.1:{port}");
        GatewayUrlRouter.SetEnabled(true);
    }

    public void Dispose()
    {
        GatewayUrlRouter.SetEnabled(false);
        Environment.SetEnvironmentVariable("GATEWAY_ADDRESS", null);
        _gateway.Close();
    }

    private static string ReleaseUrl(string fileName) => $"{StringTable.Text123()}://{StringTable.Text124()}/{StringTable.Text126()}{fileName}";

    /// <summary>Answers the next request with the body and returns the path it asked for.</summary>
    private async Task<string> AnswerAsync(string body)
    {
        HttpListenerContext request = await _gateway.GetContextAsync();
        request.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes(body));
        request.Response.Close();
        return request.Request.Url!.AbsolutePath;
    }

    [Fact]
    public async Task WithTheGatewayOnTheCatalogRequestGoesToTheGatewayUnderItsHost()
    {
        _settings.RemoteCatalogUrl = ReleaseUrl(StringTable.Text128());
        Task<UpdateManifest> refresh = LauncherJobs.RefreshCatalogAsync(_settings);

        Assert.Equal($"/{StringTable.Text124()}/{StringTable.Text126()}{StringTable.Text128()}", await AnswerAsync("{}"));
        // The gateway's answer reaches the catalog checks: an empty catalog has no schema.
        var error = await Assert.ThrowsAsync<InvalidDataException>(() => refresh);
        Assert.Equal(StringTable.GetString547(), error.Message);
    }

    [Fact]
    public async Task NewsThatCannotBeVerifiedFallBackToTheCachedNews()
    {
        _settings.NewsFeedUrl = ReleaseUrl(StringTable.Text129());
        Task<SignedManifest?> news = LauncherJobs.LoadNewsAsync(_settings);

        Assert.Equal($"/{StringTable.Text124()}/{StringTable.Text126()}{StringTable.Text129()}",
            await AnswerAsync("""{"SchemaVersion":1,"Version":"1","Items":[],"Signature":"AAAA"}"""));
        // The signature check refuses it (its key is a placeholder), and no news is cached.
        Assert.Null(await news);
        Assert.False(File.Exists(ManifestClient.GetManifestPath()));
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
