namespace App.Launcher;

using System;

/// <summary>
/// Decides, per request, whether it goes through the gateway and to which address. The gateway
/// takes the original host as the first path segment, followed by the original path and query.
/// The GATEWAY_ADDRESS environment variable (host:port) replaces LauncherFiles.GatewayAddress.
/// </summary>
internal sealed class GatewayProbe
{
    internal Uri? GetRelayUri(Uri requestUri)
    {
        if (!GatewayUrlRouter.IsEnabled)
        {
            return null;
        }
        string address = Environment.GetEnvironmentVariable("GATEWAY_ADDRESS") ?? LauncherFiles.GatewayAddress;
        return new Uri("http://" + address + "/" + requestUri.Host + requestUri.PathAndQuery);
    }
}
