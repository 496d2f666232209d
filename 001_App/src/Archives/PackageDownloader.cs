/*
 * Downloads every file named by an update manifest (its mods plus an optional runtime bundle) into
 * a new, uniquely named folder under a cache root, running up to four entries at a time. For each
 * entry it first searches older folders under the same root for a copy that still verifies and
 * reuses it. Otherwise it streams the file through one shared HTTP client with retries, checks its
 * length and SHA-256 hash, and stores it through EncryptedFile. Any failing entry cancels a shared
 * token so the others stop. When every entry succeeds, a marker file holding the manifest version
 * is written, and the new folder's path is returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using App.Launcher;
using App.Strings;
using SecureBuffers;

namespace App.Archives
{
    internal static class PackageDownloader
    {
        /// <summary>
        /// Number of entry tasks that may hold the throttle semaphore at once; the rest wait in
        /// ProcessEntryAsync.
        /// </summary>
        private const int MaxParallelDownloads = 4;
        /// <summary>
        /// Used both as the FileStream buffer size and as the size of the read buffer copied into
        /// it.
        /// </summary>
        private const int BufferSize = 1024 * 1024;

        /// <summary>
        /// A single client for all downloads, built once in the static constructor so pooled
        /// connections are reused between entries and calls.
        /// </summary>
        private static readonly HttpClient Client;

        static PackageDownloader()
        {
            // Redirects are turned off in the handler, so a 3xx reaches the caller as an ordinary
            // response, and SendWithRetryAsync rejects it; pooled connections are replaced after
            // ten minutes.
            Client = new HttpClient(GatewayUrlRouter.CreateGatewayHandler(new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.All,
                ConnectTimeout = TimeSpan.FromSeconds(60),
                MaxConnectionsPerServer = 8,
                PooledConnectionLifetime = TimeSpan.FromMinutes(10)
            }))
            {
                // HTTP/2 is requested first, and the policy lets the request drop to a lower
                // version when the server does not offer it.
                Timeout = TimeSpan.FromMinutes(10),
                DefaultRequestVersion = HttpVersion.Version20,
                DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower
            };
        }

        /// <summary>
        /// Makes up to three GET attempts and returns as soon as headers arrive with a status
        /// outside 300–399; the body is left unread, and the caller owns and disposes the response.
        /// Error statuses such as 404 are returned, not retried, and the caller's
        /// EnsureSuccessStatusCode handles them. Network errors, client timeouts and rejected
        /// redirects are retried.
        /// </summary>
        private static async Task<HttpResponseMessage> SendWithRetryAsync(string url, string label, IProgress<string>? progress, CancellationToken cancellationToken)
        {
            Exception? exception = null;
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // ResponseHeadersRead returns once headers are in, so the caller can stream a
                    // large body instead of buffering it.
                    HttpResponseMessage response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    int statusCode = (int)response.StatusCode;
                    // The redirect exception is thrown inside the try, so the HttpRequestException
                    // handler below catches it and the redirect is retried like a network failure
                    // before the method gives up.
                    if (statusCode >= 300 && statusCode < 400)
                    {
                        response.Dispose();
                        throw new HttpRequestException(StringTable.RedirectNotAllowedMessage());
                    }
                    return response;
                }
                catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
                {
                    exception = ex;
                }
                catch (HttpRequestException ex)
                {
                    exception = ex;
                }
                // No wait or retry message after the third failure.
                if (attempt >= 3) break;
                progress?.Report($"{StringTable.RetryingPrefix()}{attempt + 1}{StringTable.RetryingInfix()}{label}");
                // Linear backoff: 2 seconds after attempt 1 and 4 seconds after attempt 2; the
                // wait itself can be cancelled.
                await Task.Delay(TimeSpan.FromSeconds(attempt * 2), cancellationToken).ConfigureAwait(false);
            }
            // Reached only after three caught failures, so the last one is attached as the inner
            // exception.
            throw new HttpRequestException(StringTable.RequestFailedMessage() + label, exception);
        }

        /// <summary>
        /// Without urlResolver each entry's DownloadUrl is fetched as a plain, unencrypted
        /// download. With it, the resolver supplies a ResolvedDownload per entry that may carry a
        /// content key, and its calls run one at a time.
        /// </summary>
        public static async Task<string> DownloadPackageAsync(UpdateManifest manifest, string cacheRoot, IProgress<string>? progress = null, IProgress<TransferProgress>? details = null, CancellationToken cancellationToken = default, Func<ModFileEntry, CancellationToken, Task<ResolvedDownload>>? urlResolver = null)
        {
            manifest.Validate();
            // The runtime bundle, when present, is appended after the mods, so its 1-based index
            // is the mod count plus one.
            var entries = manifest.Mods.Concat(manifest.RuntimeBundle == null ? Array.Empty<ModFileEntry>() : new[] { manifest.RuntimeBundle.ToModFileEntry() }).ToArray();
            // Fails before any folder is created and names every entry missing a URL, not just the
            // first.
            if (urlResolver == null && entries.Any(entry => string.IsNullOrWhiteSpace(entry.DownloadUrl)))
            {
                throw new InvalidOperationException(StringTable.MissingUrlsMessage() + string.Join(StringTable.ListSeparator(), entries.Where(entry => string.IsNullOrWhiteSpace(entry.DownloadUrl)).Select(entry => entry.FileName)));
            }
            Directory.CreateDirectory(cacheRoot);
            // A fresh folder per call keeps this run apart from earlier ones, which stay under
            // cacheRoot as reuse candidates.
            var workFolder = Path.Combine(cacheRoot, Guid.NewGuid().ToString(StringTable.Text094()));
            Directory.CreateDirectory(workFolder);
            // Sum of declared plaintext sizes; it is the overall total reported in
            // TransferProgress.
            var totalBytes = entries.Sum(entry => entry.SizeBytes);
            long bytesDownloaded = 0;
            int completedFiles = 0;
            using var throttle = new SemaphoreSlim(MaxParallelDownloads);
            using var resolverLock = new SemaphoreSlim(1, 1);
            // A linked source lets one failing entry cancel its siblings without cancelling the
            // caller's token.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            async Task ProcessEntryAsync(ModFileEntry entry, int index)
            {
                // Acquired before the try, so if cancellation interrupts the wait, the finally
                // that releases the throttle never runs for a slot that was never taken.
                await throttle.WaitAsync(cancellation.Token).ConfigureAwait(false);
                long reportedBytes = 0;

                // Keeps per-entry progress rising and within the entry's size, and adds only the
                // new part to the shared total atomically. Example: reportedBytes 300 and
                // bytesDone 250 clamp to 300, giving delta 0, so nothing is reported.
                void ReportProgress(long bytesDone)
                {
                    bytesDone = Math.Clamp(bytesDone, reportedBytes, entry.SizeBytes);
                    long delta = bytesDone - reportedBytes;
                    if (delta == 0)
                    {
                        return;
                    }
                    reportedBytes = bytesDone;
                    long total = Interlocked.Add(ref bytesDownloaded, delta);
                    details?.Report(new TransferProgress(entry.FileName, index, entries.Length, bytesDone, entry.SizeBytes, total, totalBytes));
                }

                try
                {
                    try
                    {
                        var destinationPath = EncryptedFile.ResolvePath(workFolder, entry.FileName);
                        var temporaryPath = LauncherFiles.GetSafeFilePathWithExtensions(workFolder, entry.FileName + StringTable.TempFileSuffix(), new[] { StringTable.TempFileSuffix() });
                        progress?.Report(StringTable.PreparingFileMessage() + entry.FileName);
                        ResolvedDownload download;
                        if (urlResolver != null)
                        {
                            // Downloads overlap, but the resolver runs for only one entry at a
                            // time.
                            await resolverLock.WaitAsync(cancellation.Token).ConfigureAwait(false);
                            try
                            {
                                download = await urlResolver(entry, cancellation.Token).ConfigureAwait(false);
                            }
                            finally
                            {
                                resolverLock.Release();
                            }
                        }
                        else
                        {
                            download = new ResolvedDownload(
                                entry.DownloadUrl ?? throw new InvalidOperationException(StringTable.MissingDownloadUrlMessage() + entry.FileName),
                                false,
                                null);
                        }

                        // The resolved download is disposed when the entry finishes, whether it
                        // came from the cache or was fetched.
                        using (download)
                        {
                            // The key is passed only for encrypted downloads; FindCachedFileAsync
                            // uses whether it is present to choose its checks.
                            string? cachedPath = await FindCachedFileAsync(cacheRoot, workFolder, entry, download.IsEncrypted() ? download.ContentKey : null, cancellation.Token).ConfigureAwait(false);

                            if (cachedPath != null)
                            {
                                progress?.Report(StringTable.UsingCachedFileMessage() + entry.FileName);
                                // A cached file with this extension is copied as-is; any other
                                // cached file is passed through EncryptFileAsync into the
                                // destination.
                                if (cachedPath.EndsWith(StringTable.Text012(), StringComparison.OrdinalIgnoreCase))
                                {
                                    File.Copy(cachedPath, destinationPath, overwrite: false);
                                }
                                else
                                {
                                    progress?.Report(StringTable.InstallingFileMessage() + entry.FileName);
                                    await EncryptedFile.EncryptFileAsync(cachedPath, destinationPath, cancellation.Token).ConfigureAwait(false);
                                }
                                // Only encrypted downloads count toward completedFiles, both here
                                // and after a fresh encrypted download.
                                if (download.IsEncrypted())
                                {
                                    Interlocked.Increment(ref completedFiles);
                                }
                                ReportProgress(entry.SizeBytes);
                                return;
                            }

                            // The expected byte count on the wire: for encrypted content
                            // ArchiveFile derives it from the plaintext size. It is checked
                            // against Content-Length, the running read total and the written file.
                            var downloadedBytes = download.IsEncrypted()
                                    ? ArchiveFile.GetEncryptedLength(entry.SizeBytes)
                                    : entry.SizeBytes;
                            progress?.Report(StringTable.DownloadingFileMessage() + entry.FileName);
                            using (var response = await SendWithRetryAsync(download.GetUrl(), entry.FileName, progress, cancellation.Token).ConfigureAwait(false))
                            {
                                response.EnsureSuccessStatusCode();
                                // Checked only when the server sends Content-Length; without it,
                                // the read and file-length checks below still apply.
                                if (response.Content.Headers.ContentLength is { } reportedLength && reportedLength != downloadedBytes)
                                {
                                    throw new InvalidDataException(StringTable.ContentLengthMismatchMessage() + entry.FileName);
                                }
                                await using (var source = await response.Content.ReadAsStreamAsync(cancellation.Token).ConfigureAwait(false))
                                await using (var destination = new FileStream(temporaryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, BufferSize, FileOptions.Asynchronous | FileOptions.SequentialScan))
                                {
                                    var buffer = new byte[BufferSize];
                                    long totalReadBytes = 0;
                                    int bytesRead;
                                    while ((bytesRead = await source.ReadAsync(buffer, cancellation.Token).ConfigureAwait(false)) > 0)
                                    {
                                        totalReadBytes += bytesRead;
                                        // Stops as soon as the body runs past the expected length
                                        // instead of writing it all first.
                                        if (totalReadBytes > downloadedBytes)
                                        {
                                            throw new InvalidDataException(StringTable.DownloadTooLargeMessage() + entry.FileName);
                                        }
                                        await destination.WriteAsync(buffer.AsMemory(0, bytesRead), cancellation.Token).ConfigureAwait(false);
                                        // Scales wire bytes to the plaintext size for progress.
                                        // Example: SizeBytes 1000, downloadedBytes 1040, 520 read
                                        // gives 520*1000/1040 = 500. Doubles avoid long overflow
                                        // in the product, and Max(1) avoids dividing by zero.
                                        ReportProgress((long)Math.Min((double)entry.SizeBytes, (double)totalReadBytes * entry.SizeBytes / Math.Max(1L, downloadedBytes)));
                                    }
                                }
                                progress?.Report(StringTable.VerifyingFileMessage() + entry.FileName);
                                // Catches a body that ended early, which the loop above does not
                                // detect.
                                var writtenLength = new FileInfo(temporaryPath).Length;
                                if (writtenLength != downloadedBytes)
                                {
                                    throw new InvalidDataException(StringTable.DownloadSizeMismatchMessage() + entry.FileName);
                                }
                                // Encrypted content is verified by hashing through the key, then
                                // moved into place without re-encryption.
                                if (download.IsEncrypted())
                                {
                                    if (download.ContentKey == null)
                                    {
                                        throw new InvalidDataException(StringTable.MissingContentKeyMessage());
                                    }

                                    if (!await ArchiveFile.VerifyStreamHashAsync(
                                            temporaryPath,
                                            download.ContentKey,
                                            entry.SizeBytes,
                                            entry.Sha256,
                                            cancellation.Token).ConfigureAwait(false))
                                    {
                                        throw new InvalidDataException(StringTable.EncryptedHashMismatchMessage() + entry.FileName);
                                    }

                                    File.Move(
                                        temporaryPath,
                                        destinationPath,
                                        overwrite: false);
                                    Interlocked.Increment(ref completedFiles);
                                    ReportProgress(entry.SizeBytes);
                                    return;
                                }
                                // Plain content must match the manifest hash, compared without
                                // regard to case, before it is encrypted into the destination.
                                var temporaryHash = await LauncherFiles.ComputeFileHashAsync(temporaryPath).ConfigureAwait(false);
                                if (!string.Equals(temporaryHash, entry.Sha256, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new InvalidDataException(StringTable.HashMismatchMessage() + entry.FileName);
                                }
                                progress?.Report(StringTable.InstallingFileMessage() + entry.FileName);

                                try
                                {
                                    await EncryptedFile.EncryptFileAsync(temporaryPath, destinationPath, cancellation.Token).ConfigureAwait(false);
                                }
                                finally
                                {
                                    try
                                    {
                                        // The temporary file is removed whether encryption
                                        // succeeded or not; a failed delete is ignored so it
                                        // cannot hide the result.
                                        File.Delete(temporaryPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Re-reads the stored file to confirm it matches the entry.
                                if (!await EncryptedFile.VerifyEntryAsync(destinationPath, entry, cancellation.Token).ConfigureAwait(false))
                                {
                                    throw new InvalidDataException(StringTable.InstalledFileInvalidMessage() + entry.FileName);
                                }
                                ReportProgress(entry.SizeBytes);
                            }
                        }
                    }
                    catch
                    {
                        // Any failure, cancellation included, cancels the linked token so sibling
                        // tasks waiting on the throttle or mid-transfer stop, then rethrows.
                        cancellation.Cancel();
                        throw;
                    }
                }
                finally
                {
                    throttle.Release();
                }
            }

            // All entry tasks start at once, and the throttle limits how many run; Task.WhenAll
            // rethrows if any entry failed.
            await Task.WhenAll(entries.Select((entry, i) => ProcessEntryAsync(entry, i + 1)).ToArray()).ConfigureAwait(false);
            // Reached only when no entry threw. The marker's name depends on whether
            // completedFiles equals the entry count, and its content is the manifest version.
            File.WriteAllText(
                Path.Combine(
                        workFolder,
                        completedFiles == entries.Length ? StringTable.GetString538() : StringTable.GetString537()
                    ),
                manifest.Version
            );
            return workFolder;
        }

        /// <summary>
        /// Scans the subfolders of the cache root, newest write time first, skipping the current
        /// work folder and reparse points, and returns the first file that passes verification, or
        /// null. Each folder offers two candidates: the stored file, checked by key-based hash when
        /// a key is given and by EncryptedFile checks otherwise, and a raw file with one of two
        /// extensions, checked by size and SHA-256.
        /// </summary>
        private static async Task<string?> FindCachedFileAsync(string searchRoot, string excludePath, ModFileEntry entry, SecureBufferHandle? contentKey, CancellationToken cancellationToken)
        {
            foreach (var existingDirectory in new DirectoryInfo(searchRoot).EnumerateDirectories().OrderByDescending(directory => directory.LastWriteTimeUtc))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (existingDirectory.FullName == excludePath || (existingDirectory.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    continue;
                }
                var cachedPath = EncryptedFile.ResolvePath(existingDirectory.FullName, entry.FileName);
                if (File.Exists(cachedPath) && (File.GetAttributes(cachedPath) & FileAttributes.ReparsePoint) == 0)
                {
                    // With a key, a header check must pass before the costlier full hash, thanks
                    // to short-circuit evaluation.
                    var verified = contentKey != null
                        && ArchiveFile.TryVerifyHeader(cachedPath, entry.SizeBytes)
                        && await ArchiveFile.VerifyStreamHashAsync(cachedPath, contentKey, entry.SizeBytes, entry.Sha256, cancellationToken).ConfigureAwait(false);
                    if (verified)
                    {
                        return cachedPath;
                    }
                    // Used only when no key was given, so a file that failed the key-based check
                    // is not re-tested this way.
                    verified = contentKey == null && await EncryptedFile.IsValidFileAsync(cachedPath, cancellationToken).ConfigureAwait(false);
                    if (verified && await EncryptedFile.VerifyEntryAsync(cachedPath, entry, cancellationToken).ConfigureAwait(false))
                    {
                        return cachedPath;
                    }
                }

                // The raw candidate must match both the declared size and the hash; the size
                // comparison runs first so a mismatched file is not hashed.
                var cachedTemporaryPath = LauncherFiles.GetSafeFilePathWithExtensions(existingDirectory.FullName, entry.FileName, new[] { StringTable.Text270(), StringTable.Text029() });
                if (File.Exists(cachedTemporaryPath) &&
                    (File.GetAttributes(cachedTemporaryPath) & FileAttributes.ReparsePoint) == 0 &&
                    new FileInfo(cachedTemporaryPath).Length == entry.SizeBytes &&
                    string.Equals(await LauncherFiles.ComputeFileHashAsync(cachedTemporaryPath).ConfigureAwait(false), entry.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    return cachedTemporaryPath;
                }
            }
            return null;
        }
    }
}
