/*
 * Builds the HTTP handler chain and the only request URIs the archive code accepts. CreateHandler
 * nests a socket handler inside the GatewayUrlRouter handler, and wraps both in
 * SizeLimitedHandler. Redirects are off and all decompression methods are on in the innermost
 * handler, so the size cap sees decoded bytes. BuildEndpoint accepts one exact base string and a
 * fixed set of routes, and throws InvalidDataException for anything else.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using App.Launcher;
using App.Strings;

namespace App.Archives;

internal static class EndpointBuilder
{
    internal const string FunctionsEndpoint = "https://functions.yandexcloud.net/YOUR_FUNCTION_ID";

    internal static HttpMessageHandler CreateHandler(int connectTimeoutSeconds) => new SizeLimitedHandler(GatewayUrlRouter.CreateGatewayHandler(new SocketsHttpHandler
    {
        AllowAutoRedirect = false,
        AutomaticDecompression = DecompressionMethods.All,
        ConnectTimeout = TimeSpan.FromSeconds(connectTimeoutSeconds),
    }));

    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        MaxDepth = 32,
    };

    /// <summary>
    /// The match is exact and ordinal, with no trimming or case folding. A base that differs only
    /// by a trailing slash or letter case is rejected.
    /// </summary>
    internal static bool IsValidBase(string baseUrl) => string.Equals(baseUrl, StringTable.Text249(), StringComparison.Ordinal);

    internal static Uri BuildEndpoint(string configuredBase, string route = "")
    {
        if (!IsValidBase(configuredBase))
        {
            throw new InvalidDataException(StringTable.GetString818());
        }

        // A null route is rejected. The empty route maps to the base plus Text017(). Any other
        // route must equal one of the eight listed table entries.
        if (route is null || !(route.Length == 0
            || route == StringTable.Text240()
            || route == StringTable.Text241()
            || route == StringTable.Text242()
            || route == StringTable.Text243()
            || route == StringTable.Text244()
            || route == StringTable.Text245()
            || route == StringTable.Text246()
            || route == StringTable.Text247()))
        {
            throw new InvalidDataException(StringTable.GetString819());
        }

        // A non-empty route is joined to the base through the GetString820() separator.
        return new Uri(StringTable.Text249() + (route.Length == 0 ? StringTable.Text017() : StringTable.GetString820() + route), UriKind.Absolute);
    }
}
