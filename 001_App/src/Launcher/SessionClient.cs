/*
 * Talks to the control server through one shared HttpClient. ConnectAsync posts the installation,
 * device key fields and catalog summary, then checks the returned PlaybackAuthorization against
 * what it sent and opens any key envelopes. RequestSessionAsync trades that authorization's token
 * for a SessionInfo, or for null when the server asks the client to back off. RefreshSessionAsync
 * renews the authorization, and RefreshWithRetryAsync hands that step to RetryHelper. Every call
 * runs CheckForBanAsync before it looks at the status code, and a refresh needs an authorization
 * whose DeviceKeyId and Annotation were set by ConnectAsync or an earlier refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using App.Archives;
using App.Strings;

namespace App.Launcher;

internal static class SessionClient
{
    /// <summary>
    /// All calls share this client, and the 8-second timeout applies to each request; a timeout
    /// surfaces as an exception from the awaited call, not as a null result.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient(EndpointBuilder.CreateHandler(4))
    {
        Timeout = System.TimeSpan.FromSeconds(8d)
    };

    public static async Task<PlaybackAuthorization> ConnectAsync(
        LauncherSettings settings,
        CancellationToken cancellationToken = default,
        bool allowCreate = false,
        UpdateManifest? primaryCatalog = null)
    {
        // The URL and a GUID-shaped InstallationId must both be present, since the id also keys
        // the device key store and the opening of envelopes.
        if (string.IsNullOrWhiteSpace(settings.ServerStatusUrl) || !Guid.TryParse(settings.InstallationId, out _))
        {
            throw new InvalidOperationException(StringTable.GetString871());
        }

        Uri validateUri = EndpointBuilder.BuildEndpoint(settings.ServerStatusUrl, StringDecoder.GetString(5));
        DeviceKey? deviceKey = null;
        try
        {
            // A missing or unreadable key does not stop the call. The exception's type name is
            // logged and the request goes out with null key fields.
            deviceKey = DeviceKeyStore.Load(settings.InstallationId);
        }
        catch (Exception ex) when (ex is CryptographicException || ex is IOException || ex is UnauthorizedAccessException)
        {
            LauncherFiles.AppendLog(string.Concat(StringTable.GetString872(), ex.GetType().Name));
        }

        // With no catalog passed, the default one is loaded. It is validated and its signature
        // verified before the request is built.
        primaryCatalog ??= UpdateManifest.LoadDefault();
        primaryCatalog.Validate();
        CatalogSigning.VerifySignature(primaryCatalog);
        // The server echoes this hash and the catalog Version back, and both are compared further
        // down.
        string catalogHash = CatalogSigning.ComputeSummaryHash(primaryCatalog);

        Dictionary<string, object?> payload = new Dictionary<string, object?>
        {
            [StringTable.GetString747()] = settings.InstallationId,
            [StringTable.GetString749()] = LauncherFiles.AppVersion,
            [StringTable.GetString866()] = deviceKey?.GetKeyId(),
            [StringTable.GetString867()] = deviceKey?.GetPublicKey(),
            [StringTable.GetString868()] = deviceKey?.GetKeyProof(),
            [StringTable.GetString873()] = 1,
            [StringTable.GetString874()] = 1,
            [StringTable.GetString875()] = allowCreate ? 1 : 0,
            [StringTable.GetString876()] = 1,
            [StringTable.GetString877()] = primaryCatalog.Version,
            [StringTable.GetString878()] = catalogHash
        };
        using HttpResponseMessage response = await httpClient
            .PostAsJsonAsync(validateUri, payload, cancellationToken)
            .ConfigureAwait(false);

        // The ban check runs before the status check, so CheckForBanAsync sees the response
        // whatever its status code.
        await ResponseValidator.CheckForBanAsync(response).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.UpgradeRequired)
        {
            throw new CorruptRecordException(StringTable.GetString879(), (int)response.StatusCode);
        }

        // A body that deserialises to null is treated as invalid data and is never returned.
        PlaybackAuthorization result = await response.Content
            .ReadFromJsonAsync<PlaybackAuthorization>(EndpointBuilder.JsonOptions, cancellationToken)
            .ConfigureAwait(false) ?? throw new InvalidDataException(StringTable.GetString880());

        // A refusal message uses the server's Reason when it is present. Otherwise it is built
        // around MinimumVersion, or a fallback text when that is null too.
        if (response.StatusCode == HttpStatusCode.UpgradeRequired || !result.IsAllowed)
        {
            throw new InvalidOperationException(result.Reason
                ?? string.Concat(StringTable.GetString881(), result.MinimumVersion ?? StringTable.GetString882(), StringTable.Text027()));
        }

        // A token is required, and an ExpiresAt at or before now is rejected. A missing ExpiresAt
        // passes this check.
        if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(result.Token)
            || result.ExpiresAt is { } acceptedExpiry && acceptedExpiry <= DateTimeOffset.UtcNow)
        {
            throw new InvalidOperationException(StringTable.GetString883());
        }

        // The version must match exactly, while the hash match ignores case. Together they bind
        // the authorization to the catalog loaded above.
        if (!string.Equals(result.CatalogVersion, primaryCatalog.Version, StringComparison.Ordinal)
            || !string.Equals(result.ModManifestHash, catalogHash, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.GetString884());
        }

        // A key id the server reports as accepted must equal the local one. With no local key,
        // this check is skipped.
        if (result.DeviceKeyAccepted && deviceKey != null
            && !string.Equals(result.DeviceKeyId, deviceKey.GetKeyId(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException(StringTable.GetString885());
        }

        // Protected mod access needs the local key, an accepted key id and an envelope. The opened
        // envelope is stored in Annotation, which RefreshSessionAsync later requires and sends
        // back.
        if (result.ProtectedModAccessEnabled)
        {
            if (deviceKey == null || !result.DeviceKeyAccepted
                || string.IsNullOrWhiteSpace(result.DeviceKeyId)
                || result.DeviceAccessEnvelope == null)
            {
                throw new InvalidDataException(StringTable.GetString886());
            }

            result = result with
            {
                Annotation = DeviceKeyStore.OpenEnvelope(settings.InstallationId, result.DeviceKeyId, result.DeviceAccessEnvelope)
            };
        }

        // Key delivery is accepted only when the caller passed allowCreate and protected mod
        // access is also on. The content key envelope is then opened into Tag.
        if (result.KeyDeliveryEnabled)
        {
            if (!allowCreate)
            {
                throw new InvalidDataException(StringTable.GetString887());
            }

            if (!result.ProtectedModAccessEnabled || deviceKey == null
                || string.IsNullOrWhiteSpace(result.DeviceKeyId)
                || string.IsNullOrWhiteSpace(result.ContentKeyId)
                || result.ContentKeyEnvelope == null)
            {
                throw new InvalidDataException(StringTable.GetString888());
            }

            result = result with
            {
                Tag = DeviceKeyStore.OpenEnvelope(settings.InstallationId, result.DeviceKeyId, result.ContentKeyId, result.ContentKeyEnvelope)
            };
        }
        return result;
    }

    /// <summary>
    /// Instead of throwing on 429 or 503, this returns null so that the caller can wait and try
    /// again. Other non-success codes throw CorruptRecordException.
    /// </summary>
    public static async Task<SessionInfo?> RequestSessionAsync(
        LauncherSettings settings,
        string codeVerifier,
        PlaybackAuthorization authorization,
        CancellationToken cancellationToken = default,
        Action<TimeSpan>? retryAfter = null,
        Action<string>? diagnostic = null)
    {
        // An authorization without a token is rejected before any request is sent.
        if (string.IsNullOrWhiteSpace(authorization.Token))
        {
            throw new InvalidOperationException(StringTable.GetString860());
        }

        Uri sessionUri = EndpointBuilder.BuildEndpoint(settings.ServerStatusUrl, StringTable.Text244());
        Dictionary<string, object?> payload = new Dictionary<string, object?>
        {
            [StringTable.GetString747()] = settings.InstallationId,
            [StringTable.GetString749()] = LauncherFiles.AppVersion,
            [StringTable.GetString748()] = codeVerifier,
            [StringTable.GetString759()] = authorization.Token
        };
        using HttpResponseMessage response = await httpClient
            .PostAsJsonAsync(sessionUri, payload, cancellationToken)
            .ConfigureAwait(false);

        await ResponseValidator.CheckForBanAsync(response).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.TooManyRequests || response.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            // Retry-After may carry a delta or an absolute date, and a date is turned into the
            // time left from now. For example, a date 30 s ahead gives 30 s. A past date gives a
            // negative span, and a missing header gives zero; neither is reported to retryAfter.
            TimeSpan delay = response.Headers.RetryAfter?.Delta
                ?? (response.Headers.RetryAfter?.Date - DateTimeOffset.UtcNow)
                ?? TimeSpan.Zero;
            if (delay > TimeSpan.Zero)
            {
                retryAfter?.Invoke(delay);
            }
            // The diagnostic text ends with the numeric status, for example 429.
            diagnostic?.Invoke($"{StringTable.GetString861()}{(int)response.StatusCode}");
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            throw new CorruptRecordException(StringTable.GetString862(), (int)response.StatusCode);
        }
        response.EnsureSuccessStatusCode();

        // A null body throws rather than returning null, so null from this method always means
        // back-off.
        return await response.Content
            .ReadFromJsonAsync<SessionInfo>(EndpointBuilder.JsonOptions, cancellationToken)
            .ConfigureAwait(false) ?? throw new InvalidDataException(StringTable.GetString863());
    }

    /// <summary>
    /// RetryHelper receives the current authorization, the refresh step, a way to read its expiry
    /// and a clock. It decides when and how often the refresh runs.
    /// </summary>
    internal static Task<PlaybackAuthorization> RefreshWithRetryAsync(
        LauncherSettings settings,
        string codeVerifier,
        PlaybackAuthorization authorization)
    {
        return RetryHelper.RetryWithExpiryAsync(
            current => RefreshSessionAsync(settings, codeVerifier, current),
            authorization,
            current => current.ExpiresAt,
            () => DateTimeOffset.UtcNow);
    }

    internal static async Task<PlaybackAuthorization> RefreshSessionAsync(
        LauncherSettings settings,
        string codeVerifier,
        PlaybackAuthorization authorization)
    {
        // In this method a key load failure is not caught and goes straight to the caller.
        DeviceKey deviceKey = DeviceKeyStore.Load(settings.InstallationId);
        // The authorization must belong to the current device key and carry an opened Annotation.
        // Otherwise the method throws and nothing is sent.
        if (deviceKey.GetKeyId() != authorization.DeviceKeyId || string.IsNullOrEmpty(authorization.Annotation))
        {
            throw new InvalidDataException(StringTable.GetString864());
        }

        Uri refreshUri = EndpointBuilder.BuildEndpoint(settings.ServerStatusUrl, StringTable.Text242());
        // The previous token and opened Annotation are sent together with fresh key fields.
        Dictionary<string, object?> payload = new Dictionary<string, object?>
        {
            [StringTable.GetString747()] = settings.InstallationId,
            [StringTable.GetString749()] = LauncherFiles.AppVersion,
            [StringTable.GetString748()] = codeVerifier,
            [StringTable.GetString759()] = authorization.Token,
            [StringTable.GetString865()] = authorization.Annotation,
            [StringTable.GetString866()] = deviceKey.GetKeyId(),
            [StringTable.GetString867()] = deviceKey.GetPublicKey(),
            [StringTable.GetString868()] = deviceKey.GetKeyProof()
        };
        using HttpResponseMessage response = await httpClient
            .PostAsJsonAsync(refreshUri, payload)
            .ConfigureAwait(false);

        await ResponseValidator.CheckForBanAsync(response).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new CorruptRecordException(StringTable.GetString869(), (int)response.StatusCode);
        }

        PlaybackAuthorization? result = await response.Content
            .ReadFromJsonAsync<PlaybackAuthorization>(EndpointBuilder.JsonOptions)
            .ConfigureAwait(false);

        // The refreshed authorization must keep the same key id, catalog version and hash. It must
        // still grant protected mod access with a new device envelope and must not deliver a
        // content key. Any mismatch throws instead of returning a partial result.
        if (result == null || !result.IsAllowed || string.IsNullOrEmpty(result.Token)
            || result.ExpiresAt is not { } expiresAt
            || expiresAt <= DateTimeOffset.UtcNow.AddSeconds(-600d)
            || !result.DeviceKeyAccepted
            || result.DeviceKeyId != deviceKey.GetKeyId()
            || !result.ProtectedModAccessEnabled
            || result.DeviceAccessEnvelope == null
            || result.KeyDeliveryEnabled
            || result.ContentKeyEnvelope != null
            || result.CatalogVersion != authorization.CatalogVersion
            || result.ModManifestHash != authorization.ModManifestHash)
        {
            throw new InvalidDataException(StringTable.GetString870());
        }

        // The new envelope is opened into Annotation, so the returned value is ready for the next
        // refresh.
        return result with
        {
            Annotation = DeviceKeyStore.OpenEnvelope(settings.InstallationId, deviceKey.GetKeyId(), result.DeviceAccessEnvelope)
        };
    }
}
