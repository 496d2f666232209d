/*
 * An HTTP pipeline stage that asks GatewayProbe for a relay address for each request; when one is
 * returned, the request is copied to that address and sent on, otherwise it passes through
 * unchanged.
 */
namespace App.Launcher;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

internal sealed class RelayHandler(HttpMessageHandler innerHandler, GatewayProbe probe) : DelegatingHandler(innerHandler)
{
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        => probe.GetRelayUri(request.RequestUri!) is { } targetUri ? RelayAsync(request, targetUri, cancellationToken) : base.SendAsync(request, cancellationToken);

    /// <summary>
    /// The copy shares the original's content object rather than duplicating the body.
    /// </summary>
    private async Task<HttpResponseMessage> RelayAsync(HttpRequestMessage request, Uri targetUri, CancellationToken cancellationToken)
    {
        using HttpRequestMessage relayedRequest = new HttpRequestMessage(request.Method, targetUri)
        {
            Version = request.Version,
            VersionPolicy = request.VersionPolicy,
            Content = request.Content
        };
        foreach (var header in request.Headers)
        {
            // Copies every header except one named in the string table, compared
            // case-insensitively.
            if (!header.Key.Equals(StringTable.GetString945(), StringComparison.OrdinalIgnoreCase))
            {
                relayedRequest.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
        foreach (var option in request.Options)
        {
            relayedRequest.Options.Set(new HttpRequestOptionsKey<object?>(option.Key), option.Value);
        }
        try
        {
            return await base.SendAsync(relayedRequest, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Detaching the shared content keeps the disposal of the copy, at the end of the using
            // scope, from also disposing the caller's content.
            relayedRequest.Content = null;
        }
    }
}
