using System.Net;
using System.Net.Sockets;
using App.Launcher;
using App.Strings;
using Xunit;

namespace App.Core.Tests;

public sealed class GatewayTests
{
    [Fact]
    public async Task WithTheGatewayOnTheCatalogRequestGoesToTheGatewayUnderItsHost()
    {
        int port = FreePort();
        using var gateway = new HttpListener();
        gateway.Prefixes.Add($"http://127.0.0.1:{port}/");
        gateway.Start();
        Environment.SetEnvironmentVariable("GATEWAY_ADDRESS", $"127.0.0.1:{port}");
        GatewayUrlRouter.SetEnabled(true);
        try
        {
            string catalogUrl = $"{StringTable.Text123()}://{StringTable.Text124()}/{StringTable.Text126()}{StringTable.Text128()}";
            Task<UpdateManifest> download = CatalogClient.DownloadCatalogAsync(catalogUrl);

            HttpListenerContext request = await gateway.GetContextAsync();
            Assert.Equal($"/{StringTable.Text124()}/{StringTable.Text126()}{StringTable.Text128()}", request.Request.Url!.AbsolutePath);
            request.Response.OutputStream.Write("{}"u8);
            request.Response.Close();

            // The gateway's answer reaches the catalog checks: an empty catalog has no schema.
            var error = await Assert.ThrowsAsync<InvalidDataException>(() => download);
            Assert.Equal(StringTable.GetString547(), error.Message);
        }
        finally
        {
            GatewayUrlRouter.SetEnabled(false);
            Environment.SetEnvironmentVariable("GATEWAY_ADDRESS", null);
        }
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
