/*
 * Delegating handler that buffers every response body in memory, capped at 262144 bytes, under a
 * 12 s timeout covering both the send and the body read. The body is copied into a
 * ByteArrayContent with the original headers and the actual length. Callers therefore get a fully
 * read, bounded response. On any failure, including cancellation, the response is disposed and the
 * exception rethrown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

namespace App.Archives;

internal sealed class SizeLimitedHandler(HttpMessageHandler innerHandler) : DelegatingHandler(innerHandler)
{
    internal const int MaxBodyBytes = 262144;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The linked source lets the caller's token still cancel while adding the handler's own
        // deadline.
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        timeoutSource.CancelAfter(TimeSpan.FromSeconds(12));

        var response = await base.SendAsync(request, timeoutSource.Token).ConfigureAwait(false);

        try
        {
            // A declared length above the cap fails before any read. A missing length falls
            // through to the streaming check.
            if (response.Content.Headers.ContentLength is > MaxBodyBytes)
            {
                throw new HttpRequestException(StringTable.CachedString1233());
            }

            using var body = await response.Content.ReadAsStreamAsync(timeoutSource.Token).ConfigureAwait(false);
            using var buffered = new MemoryStream();
            var buffer = new byte[8192];

            while (true)
            {
                // Each read asks for at most min(8192, cap + 1 − buffered) bytes, so at most one
                // byte past the cap is read. With 262140 buffered, 5 bytes are requested, and
                // getting all 5 makes 262145, which throws. A body of exactly 262144 bytes then
                // requests 1 byte, gets 0 and succeeds.
                var read = await body.ReadAsync(buffer.AsMemory(0, Math.Min(buffer.Length, MaxBodyBytes + 1 - (int)buffered.Length)), timeoutSource.Token).ConfigureAwait(false);

                if (read == 0)
                {
                    break;
                }

                if (buffered.Length + read > MaxBodyBytes)
                {
                    throw new HttpRequestException(StringTable.CachedString1233());
                }

                buffered.Write(buffer, 0, read);
            }

            var originalContent = response.Content;
            var limitedContent = new ByteArrayContent(buffered.ToArray());

            // All original content headers are copied first. The Content-Length set next then
            // reflects the buffered byte count.
            foreach (var header in originalContent.Headers)
            {
                limitedContent.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            limitedContent.Headers.ContentLength = buffered.Length;
            response.Content = limitedContent;
            // The original content is disposed once copied, while the response object itself is
            // returned.
            originalContent.Dispose();

            return response;
        }
        catch
        {
            response.Dispose();
            throw;
        }
    }
}
