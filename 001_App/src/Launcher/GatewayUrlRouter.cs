namespace App.Launcher;

using System.Net.Http;

/// <summary>
/// Builds the handler every launcher HttpClient sends through. While the gateway is enabled (the
/// UseGateway setting), each request goes to the gateway instead of its own host.
/// </summary>
internal static class GatewayUrlRouter
{
    private static volatile bool enabled;

    internal static bool IsEnabled => enabled;

    internal static void SetEnabled(bool value) => enabled = value;

    internal static HttpMessageHandler CreateGatewayHandler(HttpMessageHandler innerHandler) => new RelayHandler(innerHandler, new GatewayProbe());
}
