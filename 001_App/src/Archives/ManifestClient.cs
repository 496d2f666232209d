/*
 * Downloads a JSON manifest of update items with a byte cap, checks its structure, verifies its
 * ECDSA signature, and caches it on disk. FetchManifestAsync reads the response into memory and
 * passes the text to Parse. Parse runs VerifySignature, which calls Validate and then checks the
 * signature against the bytes CanonicalPayload builds from the fields. Only a manifest that passes
 * these checks is written to the cache path. LoadCachedManifest reads that file back through the
 * same Parse checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using App.Launcher;
using App.Strings;

namespace App.Archives;

/// <summary>
/// One manifest entry mapped from JSON; its string properties default to StringTable.Text017() when
/// the JSON omits them.
/// </summary>
public sealed class UpdateItem
{
    [JsonPropertyName("Id")]
    public string Id { get; set; } = StringTable.Text017();
    [JsonPropertyName("PublishedAt")]
    public string PublishedAt { get; set; } = StringTable.Text017();
    [JsonPropertyName("Title")]
    public string Title { get; set; } = StringTable.Text017();
    [JsonPropertyName("Body")]
    public string Body { get; set; } = StringTable.Text017();
}

public sealed class SignedManifest
{
    [JsonPropertyName("SchemaVersion")]
    public int SchemaVersion { get; set; }
    [JsonPropertyName("Version")]
    public string Version { get; set; } = StringTable.Text017();
    [JsonPropertyName("Items")]
    public List<UpdateItem> Items { get; set; } = new();
    [JsonPropertyName("Signature")]
    public string Signature { get; set; }

    /// <summary>
    /// Throws InvalidDataException at the first rule broken: schema must be 1, Version non-blank,
    /// at most 50 items, and each item needs a pattern-matching unique Id, a parseable PublishedAt,
    /// a Title of 1–120 characters and a Body of 1–4000 characters.
    /// </summary>
    public void Validate()
    {
        if (SchemaVersion != 1 || string.IsNullOrWhiteSpace(Version) || Items == null || Items.Count > 50)
        {
            throw new InvalidDataException(StringTable.GetString590());
        }
        // Ordinal comparison treats "a" and "A" as different ids; a repeated id fails because Add
        // returns false.
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (UpdateItem item in Items)
        {
            if (item == null) { throw new InvalidDataException(StringTable.GetString591()); }
            // A null Id is replaced before Regex.IsMatch, which does not accept null input.
            string id = item.Id ?? StringTable.Text017();
            if (!Regex.IsMatch(id, StringTable.GetString592()) || !ids.Add(id) ||
                !DateTimeOffset.TryParse(item.PublishedAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _) ||
                string.IsNullOrWhiteSpace(item.Title) || item.Title.Length > 120 ||
                string.IsNullOrWhiteSpace(item.Body) || item.Body.Length > 4000)
            {
                throw new InvalidDataException(StringTable.GetString593());
            }
        }
    }
}

public static class ManifestClient
{
    /// <summary>
    /// 1,048,576 bytes; this limit applies to both the declared Content-Length and the bytes
    /// actually read.
    /// </summary>
    private const int MaximumBytes = 1024 * 1024;
    /// <summary>
    /// A single shared client with redirects turned off, a 15-second connect timeout and a
    /// 45-second limit per request.
    /// </summary>
    private static readonly HttpClient HttpClient = new(GatewayUrlRouter.CreateGatewayHandler(new SocketsHttpHandler
    {
        AllowAutoRedirect = false,
        AutomaticDecompression = DecompressionMethods.All,
        ConnectTimeout = TimeSpan.FromSeconds(15)
    })) { Timeout = TimeSpan.FromSeconds(45) };

    public static string GetManifestPath() => Path.Combine(LauncherFiles.DataDirectory, StringTable.Text129());

    /// <summary>
    /// Produces the exact bytes the signature covers: a header field, the schema, the version and
    /// the item count, then four fields per item in list order. Signature is left out. Renaming or
    /// reordering any field changes these bytes, so existing signatures would stop verifying.
    /// </summary>
    private static byte[] CanonicalPayload(SignedManifest document)
    {
        var builder = new StringBuilder();
        AppendField(builder, StringTable.Text034(), StringTable.GetString594());
        AppendField(builder, StringTable.Text036(), document.SchemaVersion.ToString(CultureInfo.InvariantCulture));
        AppendField(builder, StringTable.Text038(), document.Version);
        AppendField(builder, StringTable.GetString595(), document.Items.Count.ToString(CultureInfo.InvariantCulture));
        foreach (UpdateItem item in document.Items)
        {
            AppendField(builder, StringTable.GetString596(), item.Id);
            AppendField(builder, StringTable.GetString597(), item.PublishedAt);
            AppendField(builder, StringTable.GetString598(), item.Title);
            AppendField(builder, StringTable.GetString599(), item.Body);
        }
        return Encoding.UTF8.GetBytes(builder.ToString());
    }

    internal static void AppendField(StringBuilder builder, string name, string value)
    {
        // The prefix counts UTF-8 bytes, not characters. For example, "é" is written as
        // "name:2:é\n". Because of the length, a colon or newline inside a value cannot be read as
        // a field boundary.
        builder.Append(name).Append(':').Append(Encoding.UTF8.GetByteCount(value).ToString(CultureInfo.InvariantCulture)).Append(':').Append(value).Append('\n');
    }

    public static void VerifySignature(SignedManifest document)
    {
        // Validate runs first, so CanonicalPayload only sees a non-null Items list with no null
        // items.
        document.Validate();
        if (string.IsNullOrWhiteSpace(document.Signature)) { throw new InvalidDataException(StringTable.GetString600()); }
        byte[] signature;
        try { signature = Convert.FromBase64String(document.Signature); }
        catch (FormatException) { throw new InvalidDataException(StringTable.GetString601()); }
        using var verifier = ECDsa.Create();
        // The signature must be raw r‖s in IEEE P1363 form, not DER, computed over SHA-256 of the
        // canonical payload.
        verifier.ImportSubjectPublicKeyInfo(Convert.FromBase64String(StringTable.Text121()), out _);
        if (!verifier.VerifyData(CanonicalPayload(document), signature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
        {
            throw new InvalidDataException(StringTable.GetString602());
        }
    }

    private static SignedManifest Parse(string json)
    {
        // Deserialize returns null for the JSON literal null.
        SignedManifest? document = JsonSerializer.Deserialize<SignedManifest>(json);
        if (document == null) { throw new InvalidDataException(StringTable.GetString603()); }
        VerifySignature(document);
        return document;
    }

    public static SignedManifest LoadManifestFile(string path) => Parse(File.ReadAllText(path));

    public static SignedManifest? LoadCachedManifest()
    {
        if (!File.Exists(GetManifestPath())) { return null; }
        // Any failure, whether parsing, validation or signature, returns null, so a corrupt cache
        // is handled like a missing one.
        try { return Parse(File.ReadAllText(GetManifestPath())); }
        catch { return null; }
    }

    public static async Task<SignedManifest> FetchManifestAsync(string url, CancellationToken cancellationToken = default)
    {
        string requestUrl = CatalogClient.BuildSummaryUrl(url);
        using HttpResponseMessage response = await HttpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // The header check rejects a large body early. The loop below still enforces the cap when
        // Content-Length is absent or lower than the real size.
        if (response.Content.Headers.ContentLength is { } declared && declared > MaximumBytes)
        {
            throw new InvalidDataException(StringTable.ManifestTooLargeMessage());
        }
        await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var memory = new MemoryStream();
        byte[] buffer = new byte[16 * 1024];
        int total = 0;
        int read;
        while ((read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            total += read;
            // The check runs before each write. When the running total of 16 KiB reads first
            // passes 1,048,576, the method throws.
            if (total > MaximumBytes) { throw new InvalidDataException(StringTable.ManifestTooLargeMessage()); }
            await memory.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
        }
        // Parsing before writing means only a verified manifest can replace the cache.
        SignedManifest document = Parse(Encoding.UTF8.GetString(memory.ToArray()));
        Directory.CreateDirectory(LauncherFiles.DataDirectory);
        // The bytes go to a temporary file, and Move with overwrite then replaces the cache path.
        // The cache file is never rewritten in place.
        string temporary = GetManifestPath() + StringTable.Text132();
        await File.WriteAllBytesAsync(temporary, memory.ToArray(), cancellationToken).ConfigureAwait(false);
        File.Move(temporary, GetManifestPath(), true);
        return document;
    }
}
