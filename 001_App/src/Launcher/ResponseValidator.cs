using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using App.Archives;

namespace App.Launcher;

internal static class ResponseValidator
{
    /// <summary>
    /// A 403 from the control server means this installation is barred. It throws with the
    /// server's reason, whatever the caller would do with the status next.
    /// </summary>
    internal static async Task CheckForBanAsync(HttpResponseMessage response)
    {
        if (response.StatusCode != HttpStatusCode.Forbidden)
            return;

        PlaybackAuthorization? refusal = null;
        try
        {
            refusal = await response.Content.ReadFromJsonAsync<PlaybackAuthorization>(EndpointBuilder.JsonOptions).ConfigureAwait(false);
        }
        catch (System.Text.Json.JsonException)
        {
        }
        throw new UnauthorizedAccessException(refusal?.Reason ?? response.ReasonPhrase);
    }
}
