/*
 * Downloads, checks and stores the launcher's update catalog, and strips marked blocks from local
 * config files. CatalogClient fetches a catalog over a retrying HttpClient, then runs
 * UpdateManifest.Parse, Validate and CatalogSigning.VerifySignature in that order. VerifySignature
 * rebuilds a canonical byte payload from the manifest's fields and checks an ECDSA signature over
 * its SHA-256 hash. A separate base catalog carrying only a runtime bundle can be fetched, and its
 * bundle merged into the main catalog before both are written with a temp-file-then-move step.
 * LauncherConfig cleans marker-delimited blocks out of config files and reports which files it
 * rewrote.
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
using System.Threading;
using System.Threading.Tasks;
using App.Strings;

namespace App.Launcher;

public static class CatalogSigning {
	internal const string SignaturePublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEbkf9cA4JqZ+bCmcAp3zKqxtptMD2aHQcYHE8c9Hv+FvxOTJQSFjkIdw4ic5lMKTLMnTd27CkPBjP7cQRXdRl9w==";

	private const string UnsignedPayloadHash = "c1e6862e2fdc0b45b6c8f0b58aeb8068ce605df2f3639d7138b65b02c0e53ece";

	/// <summary>
	/// Each field becomes key:byteCount:value plus a newline. For a key k and value 1.2 that is
	/// "k:3:1.2\n". The order, keys and presence rules here must match whatever produced the
	/// signature, so adding, reordering or renaming a field makes existing signatures fail.
	/// </summary>
	public static byte[] CanonicalPayload(UpdateManifest manifest) {
		StringBuilder builder = new StringBuilder();
		AppendField(builder, StringTable.Text034(), StringTable.Text099());
		AppendField(builder, StringTable.Text036(), manifest.SchemaVersion.ToString(CultureInfo.InvariantCulture));
		AppendField(builder, StringTable.Text038(), manifest.Version);
		AppendField(builder, StringTable.Text100(), manifest.Mods.Count.ToString(CultureInfo.InvariantCulture));
		foreach (ModFileEntry mod in manifest.Mods) {
			AppendField(builder, StringTable.Text101(), mod.FileName);
			AppendField(builder, StringTable.Text049(), mod.SizeBytes.ToString(CultureInfo.InvariantCulture));
			// Hashes are lowercased so upper- and lowercase hex in the catalog yield the same
			// payload.
			AppendField(builder, StringTable.Text050(), mod.Sha256.ToLowerInvariant());
			AppendField(builder, StringTable.Text102(), mod.DownloadUrl ?? StringTable.Text017());
		}
		// The runtime block adds lines only when a bundle is set. The launcher update below always
		// writes a presence field with one of two values.
		if (manifest.RuntimeBundle != null) {
			RuntimeBundleInfo runtime = manifest.RuntimeBundle;
			AppendField(builder, StringTable.Text103(), StringTable.Text104());
			AppendField(builder, StringTable.Text105(), runtime.FileName);
			AppendField(builder, StringTable.Text106(), runtime.SizeBytes.ToString(CultureInfo.InvariantCulture));
			AppendField(builder, StringTable.Text107(), runtime.Sha256.ToLowerInvariant());
			AppendField(builder, StringTable.Text108(), runtime.DownloadUrl ?? StringTable.Text017());
		}
		if (manifest.LauncherUpdate == null) {
			AppendField(builder, StringTable.Text109(), StringTable.Text110());
		} else {
			LauncherUpdateInfo update = manifest.LauncherUpdate;
			AppendField(builder, StringTable.Text109(), StringTable.Text104());
			AppendField(builder, StringTable.Text111(), update.Version);
			AppendField(builder, StringTable.Text112(), update.FileName);
			AppendField(builder, StringTable.Text113(), update.SizeBytes.ToString(CultureInfo.InvariantCulture));
			AppendField(builder, StringTable.Text114(), update.Sha256.ToLowerInvariant());
			AppendField(builder, StringTable.Text115(), update.DownloadUrl ?? StringTable.Text017());
		}
		// The news feed URL is added only when non-blank, so a null URL and a blank URL produce
		// the same payload.
		if (!string.IsNullOrWhiteSpace(manifest.NewsFeedUrl)) {
			AppendField(builder, StringTable.Text116(), manifest.NewsFeedUrl);
		}
		// The length prefixes are UTF-8 byte counts, which match this encoding. A value such as é
		// counts as 2.
		return Encoding.UTF8.GetBytes(builder.ToString());
	}

	/// <summary>
	/// Returns 64 lowercase hex characters: the SHA-256 of the same payload that VerifySignature
	/// checks.
	/// </summary>
	public static string ComputeHash(UpdateManifest manifest) {
		return Convert.ToHexString(SHA256.HashData(CanonicalPayload(manifest))).ToLowerInvariant();
	}

	/// <summary>
	/// Covers only the version, the mod count and each mod's name, size and hash. Schema version,
	/// URLs, runtime bundle and launcher update do not change this digest, and its first value
	/// differs from the canonical payload's.
	/// </summary>
	public static string ComputeSummaryHash(UpdateManifest manifest) {
		StringBuilder builder = new StringBuilder();
		AppendLengthPrefixedField(builder, StringTable.Text034(), StringTable.Text117());
		AppendLengthPrefixedField(builder, StringTable.Text038(), manifest.Version);
		AppendLengthPrefixedField(builder, StringTable.Text100(), manifest.Mods.Count.ToString(CultureInfo.InvariantCulture));
		foreach (ModFileEntry mod in manifest.Mods) {
			AppendLengthPrefixedField(builder, StringTable.Text101(), mod.FileName);
			AppendLengthPrefixedField(builder, StringTable.Text049(), mod.SizeBytes.ToString(CultureInfo.InvariantCulture));
			AppendLengthPrefixedField(builder, StringTable.Text050(), mod.Sha256.ToLowerInvariant());
		}
		return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
	}

	/// <summary>
	/// Throws InvalidDataException on any failure and returns normally on success. With no
	/// signature, the payload hash must equal a fixed hex value, compared case-insensitively.
	/// Otherwise the Base64 signature is checked against the SubjectPublicKeyInfo key from
	/// StringTable.Text121.
	/// </summary>
	public static void VerifySignature(UpdateManifest manifest) {
		byte[] hash = SHA256.HashData(CanonicalPayload(manifest));
		if (string.IsNullOrWhiteSpace(manifest.Signature)) {
			if (!Convert.ToHexString(hash).Equals(StringTable.Text118(), StringComparison.OrdinalIgnoreCase)) {
				throw new InvalidDataException(StringTable.Text119());
			}
		} else {
			byte[] signature;
			try {
				signature = Convert.FromBase64String(manifest.Signature);
			} catch (FormatException) {
				throw new InvalidDataException(StringTable.Text120());
			}
			using ECDsa ecdsa = ECDsa.Create();
			ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(StringTable.Text121()), out _);
			// IeeeP1363 expects raw fixed-width r||s bytes, so a DER-encoded signature fails here.
			if (!ecdsa.VerifyHash(hash, signature, DSASignatureFormat.IeeeP1363FixedFieldConcatenation)) {
				throw new InvalidDataException(StringTable.Text122());
			}
		}
	}

	/// <summary>
	/// Because of the length prefix, a value containing ':' or a newline cannot be mistaken for a
	/// field boundary.
	/// </summary>
	internal static void AppendField(StringBuilder builder, string key, string value) {
		builder.Append(key).Append(':').Append(Encoding.UTF8.GetByteCount(value).ToString(CultureInfo.InvariantCulture)).Append(':')
			.Append(value)
			.Append('\n');
	}

	/// <summary>
	/// Uses the same format as AppendField and serves ComputeSummaryHash.
	/// </summary>
	internal static void AppendLengthPrefixedField(StringBuilder builder, string key, string value) {
		builder.Append(key).Append(':').Append(Encoding.UTF8.GetByteCount(value).ToString(CultureInfo.InvariantCulture)).Append(':')
			.Append(value)
			.Append('\n');
	}
}

public static class CatalogClient {
	/// <summary>
	/// The size cap is 1 MiB and applies to both catalog downloads.
	/// </summary>
	private const int MaxCatalogBytes = 1048576;

	private static readonly HttpClient Http;

	/// <summary>
	/// Makes up to three attempts, retrying only on HttpRequestException or on a cancellation the
	/// caller did not request, such as the client timeout. It waits 2 s after the first failure and
	/// 4 s after the second, then throws with the last error inside. Non-success status codes come
	/// back as responses and are not retried. Caller cancellation during a delay propagates.
	/// </summary>
	private static async Task<HttpResponseMessage> GetResponseAsync(string url, CancellationToken cancellationToken) {
		Exception lastError = null;
		for (int attempt = 1; attempt <= 3; attempt++) {
			try {
				cancellationToken.ThrowIfCancellationRequested();
				// With ResponseHeadersRead, the call returns once headers arrive, so the caller
				// reads the body and disposes the response.
				return await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			} catch (OperationCanceledException canceled) when (!cancellationToken.IsCancellationRequested) {
				lastError = canceled;
			} catch (HttpRequestException requestError) {
				lastError = requestError;
			}
			if (attempt < 3) {
				await Task.Delay(TimeSpan.FromSeconds(attempt * 2), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
		throw new HttpRequestException(StringTable.GetString902(), lastError);
	}

	/// <summary>
	/// The trimmed URL must be absolute, have the expected scheme and host (host compared
	/// case-insensitively) and no user info, and its path must end with the expected segment plus
	/// fileName. The normalized absolute URI is returned, and error messages end with fileName.
	/// </summary>
	private static string ValidateReleaseUrl(string url, string fileName) {
		if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri uri) || uri.Scheme != StringTable.Text123() || !string.IsNullOrEmpty(uri.UserInfo) || !uri.Host.Equals(StringTable.Text124(), StringComparison.OrdinalIgnoreCase)) {
			throw new InvalidDataException(StringTable.Text125() + fileName);
		}
		if (!uri.AbsolutePath.EndsWith(StringTable.Text126() + fileName, StringComparison.OrdinalIgnoreCase)) {
			throw new InvalidDataException(StringTable.Text127() + fileName);
		}
		return uri.AbsoluteUri;
	}

	public static string BuildCatalogUrl(string url) {
		return ValidateReleaseUrl(url, StringTable.Text128());
	}

	public static string BuildSummaryUrl(string url) {
		return ValidateReleaseUrl(url, StringTable.Text129());
	}

	/// <summary>
	/// The URL is validated as a catalog URL first, then Text130 is resolved against it by standard
	/// relative-URI rules.
	/// </summary>
	private static string BuildBaseCatalogUrl(string url) {
		return new Uri(new Uri(BuildCatalogUrl(url)), StringTable.Text130()).AbsoluteUri;
	}

	public static async Task<UpdateManifest> DownloadCatalogAsync(string url, CancellationToken cancellationToken = default(CancellationToken)) {
		using HttpResponseMessage response = await GetResponseAsync(BuildCatalogUrl(url), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		response.EnsureSuccessStatusCode();
		// A missing Content-Length counts as 0 and passes this check, leaving the streaming loop
		// to enforce the cap.
		long contentLength = response.Content.Headers.ContentLength ?? 0;
		if (contentLength > MaxCatalogBytes) {
			throw new InvalidDataException(StringTable.GetString899());
		}
		await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		using MemoryStream content = new MemoryStream();
		byte[] buffer = new byte[16384];
		int total = 0;
		int read;
		while ((read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)) > 0) {
			total += read;
			// The check runs before the chunk is written, so at most the cap is buffered before
			// the throw.
			if (total > MaxCatalogBytes) {
				throw new InvalidDataException(StringTable.GetString899());
			}
			await content.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		}
		// Validate runs before the signature check, and the signature covers the fields as parsed.
		UpdateManifest manifest = UpdateManifest.Parse(Encoding.UTF8.GetString(content.ToArray()));
		manifest.Validate();
		CatalogSigning.VerifySignature(manifest);
		return manifest;
	}

	public static async Task<UpdateManifest> FetchBaseCatalogAsync(string url, CancellationToken cancellationToken = default(CancellationToken)) {
		using HttpResponseMessage response = await GetResponseAsync(BuildBaseCatalogUrl(url), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		// A 404 means no base catalog exists and yields null rather than an error.
		if (response.StatusCode == HttpStatusCode.NotFound) {
			return null;
		}
		response.EnsureSuccessStatusCode();
		long contentLength = response.Content.Headers.ContentLength ?? 0;
		if (contentLength > MaxCatalogBytes) {
			throw new InvalidDataException(StringTable.GetString900());
		}
		// Unlike DownloadCatalogAsync, the whole body is read before its size is measured.
		string text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		if (Encoding.UTF8.GetByteCount(text) > MaxCatalogBytes) {
			throw new InvalidDataException(StringTable.GetString900());
		}
		UpdateManifest manifest = UpdateManifest.Parse(text);
		manifest.Validate();
		CatalogSigning.VerifySignature(manifest);
		// A base catalog must carry a runtime bundle and no mods.
		if (manifest.RuntimeBundle == null || manifest.Mods.Count != 0) {
			throw new InvalidDataException(StringTable.GetString901());
		}
		return manifest;
	}

	public static UpdateManifest MergeCatalogs(UpdateManifest catalog, UpdateManifest runtimeCatalog) {
		// The catalog is serialized and parsed back, then only the runtime bundle is taken from
		// runtimeCatalog. A null runtimeCatalog leaves the result without a bundle. The result is
		// validated, but its signature is not checked.
		UpdateManifest merged = UpdateManifest.Parse(JsonSerializer.Serialize(catalog));
		merged.RuntimeBundle = runtimeCatalog?.RuntimeBundle;
		merged.Validate();
		return merged;
	}

	/// <summary>
	/// Each file is written to a temp path and then moved over the target, so an interrupted write
	/// leaves the previous file in place. A null runtimeCatalog deletes any stored runtime file.
	/// Only catalog is validated.
	/// </summary>
	public static void SaveCatalog(UpdateManifest catalog, UpdateManifest runtimeCatalog = null) {
		catalog.Validate();
		Directory.CreateDirectory(LauncherFiles.DataDirectory);
		string path = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text131());
		string temporaryPath = path + StringTable.Text132();
		File.WriteAllText(temporaryPath, JsonSerializer.Serialize(catalog, new JsonSerializerOptions {
			WriteIndented = true
		}));
		File.Move(temporaryPath, path, overwrite: true);
		string runtimePath = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text133());
		if (runtimeCatalog == null) {
			if (File.Exists(runtimePath)) {
				File.Delete(runtimePath);
			}
			return;
		}
		string runtimeTemporaryPath = runtimePath + StringTable.Text132();
		File.WriteAllText(runtimeTemporaryPath, JsonSerializer.Serialize(runtimeCatalog, new JsonSerializerOptions {
			WriteIndented = true
		}));
		File.Move(runtimeTemporaryPath, runtimePath, overwrite: true);
	}

	/// <summary>
	/// Redirects are off, so a 3xx response reaches EnsureSuccessStatusCode and fails there instead
	/// of being followed. The three-minute Timeout applies to each attempt separately.
	/// </summary>
	static CatalogClient() {
		Http = new HttpClient(GatewayUrlRouter.CreateGatewayHandler(new SocketsHttpHandler {
			AllowAutoRedirect = false,
			AutomaticDecompression = DecompressionMethods.All,
			ConnectTimeout = TimeSpan.FromSeconds(60.0)
		})) {
			Timeout = TimeSpan.FromMinutes(3.0)
		};
	}
}

public static class LauncherConfig {
	private static readonly string[] ConfigFolders = new string[2] {
		StringTable.Text142(),
		StringTable.Text143()
	};

	private const string OverrideBeginMarker = "; SCUM PVE Launcher: network timeout override BEGIN";

	private const string OverrideEndMarker = "; SCUM PVE Launcher: network timeout override END";

	/// <summary>
	/// Throws IOException when the local application data folder cannot be resolved. It returns
	/// only the files it rewrote.
	/// </summary>
	public static IReadOnlyList<string> GetConfigFiles() {
		string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		if (string.IsNullOrWhiteSpace(folderPath)) {
			throw new IOException(StringTable.Text134());
		}
		return ApplyTimeoutOverrides(Path.Combine(folderPath, StringTable.Text135(), StringTable.Text136(), StringTable.Text137()));
	}

	/// <summary>
	/// Missing config files are skipped. Each file is trimmed of trailing whitespace and gets one
	/// newline unless it is empty. It is rewritten without a BOM whenever the result differs, even
	/// if no block was removed.
	/// </summary>
	internal static IReadOnlyList<string> ApplyTimeoutOverrides(string configRoot) {
		List<string> changedFiles = new List<string>();
		foreach (string folder in ConfigFolders) {
			string configPath = Path.Combine(configRoot, folder, StringTable.Text138());
			if (!File.Exists(configPath)) {
				continue;
			}
			string original = File.ReadAllText(configPath);
			string cleaned = RemoveOverrideBlocks(original).TrimEnd();
			if (cleaned.Length > 0) {
				cleaned += Environment.NewLine;
			}
			if (!string.Equals(original, cleaned, StringComparison.Ordinal)) {
				string temporaryPath = configPath + StringTable.Text139();
				File.WriteAllText(temporaryPath, cleaned, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
				File.Move(temporaryPath, configPath, overwrite: true);
				changedFiles.Add(configPath);
			}
		}
		return changedFiles;
	}

	/// <summary>
	/// Removes each begin-to-end span plus the line breaks after the end marker. A begin marker
	/// with no end cuts off everything from that marker onward. With markers B and E, "a\nB x
	/// E\r\nb" becomes "a\nb".
	/// </summary>
	private static string RemoveOverrideBlocks(string content) {
		int start = content.IndexOf(StringTable.Text140(), StringComparison.Ordinal);
		while (start >= 0) {
			int end = content.IndexOf(StringTable.Text141(), start, StringComparison.Ordinal);
			if (end < 0) {
				return content.Substring(0, start);
			}
			end += StringTable.Text141().Length;
			while (end < content.Length && (content[end] == '\r' || content[end] == '\n')) {
				end++;
			}
			content = content.Remove(start, end - start);
			start = content.IndexOf(StringTable.Text140(), StringComparison.Ordinal);
		}
		return content;
	}
}
