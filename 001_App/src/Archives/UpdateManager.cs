/*
 * Downloads, verifies and launches a launcher update. GetPackageAsync confirms the update is newer
 * than the running version and locks a per-version cache directory. It reuses a cached package
 * whose size and SHA-256 match, or else downloads into a temporary file and verifies it before
 * moving it into place. Files of 32 MiB or more are first tried as four parallel ranged requests,
 * with a single retried stream as the fallback. RunInstaller repeats the version check, probes the
 * launcher directory for write access, holds the verified installer open while starting it, and
 * then shuts the WPF application down. Every request goes through one static HttpClient built in
 * the static constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using App.Launcher;
using App.Strings;

namespace App.Archives
{
    public static class UpdateManager
    {
        /// <summary>
        /// Shared by every request and built once in the static constructor, so connections are
        /// pooled across downloads.
        /// </summary>
        private static readonly HttpClient Http;
        /// <summary>
        /// 1 MiB, used both for copy buffers and as the single-stream FileStream buffer.
        /// </summary>
        private const int BufferSize = 1024 * 1024;
        /// <summary>
        /// 8 * 4 * 1 MiB = 32 MiB; smaller packages skip the parallel path and go straight to the
        /// single stream.
        /// </summary>
        private const long ParallelThreshold = 8L * 4 * BufferSize;
        private const int PartCount = 4;

        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision));
        }

        public static bool IsNewerThanCurrent(LauncherUpdateInfo update)
        {
            // False for a null update, for either version string failing to parse, and for an
            // equal or older remote version.
            return update != null && Version.TryParse(update.Version, out Version remoteVersion) && Version.TryParse(LauncherFiles.AppVersion, out Version currentVersion) && Normalize(remoteVersion) > Normalize(currentVersion);
        }

        /// <summary>Downloads the update into a temporary file next to the cached package, verifies the
        /// file size and then the SHA-256 BEFORE moving it over any existing cached file - a size or
        /// checksum mismatch never overwrites the cached file.</summary>
        public static async Task<string> GetPackageAsync(UpdateManifest manifest, IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            LauncherUpdateInfo update = UpdateSource.GetLauncherUpdate(manifest);
            update.Validate();
            if (!IsNewerThanCurrent(update))
            {
                throw new InvalidOperationException(StringTable.GetString733());
            }

            // One subdirectory per version string, so packages for different versions never share
            // a target path.
            string cacheDirectory = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text279(), update.Version);
            Directory.CreateDirectory(cacheDirectory);
            // The lock is held across the cache check, download and move, and is released in the
            // finally block.
            SafeFileAccess cacheLock = SafeFileAccess.Acquire(cacheDirectory);
            try
            {
                UpdateSource.PrepareCache(cacheDirectory, manifest);

                string targetPath = Path.Combine(cacheDirectory, update.FileName);

                // The size test runs first, so a file of the wrong length is rejected without
                // hashing it.
                if (File.Exists(targetPath) && new FileInfo(targetPath).Length == update.SizeBytes
                    && string.Equals(await LauncherFiles.ComputeFileHashAsync(targetPath).ConfigureAwait(false), update.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    return targetPath;
                }

                // Both download paths open the temp file with FileMode.CreateNew, which throws if
                // it exists, so a leftover file from an earlier run is removed first.
                string tempPath = targetPath + StringTable.CachedString1204();
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                // A missing URL fails here, before any request is sent.
                string downloadUrl = update.DownloadUrl ?? throw new InvalidDataException(StringTable.CachedString1205());
                // False means the file was too small or the parallel attempt failed and its
                // partial file was deleted; either way the single-stream download starts from
                // scratch.
                if (!await TryDownloadInPartsAsync(downloadUrl, tempPath, update.SizeBytes, progress, cancellationToken).ConfigureAwait(false))
                {
                    using HttpResponseMessage response = await GetWithRetryAsync(downloadUrl, cancellationToken).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();

                    // Content-Length can be absent (for example with chunked transfer), so it is
                    // only compared when present.
                    long? contentLength = response.Content.Headers.ContentLength;
                    if (contentLength.HasValue && contentLength.Value != update.SizeBytes)
                    {
                        throw new InvalidDataException(StringTable.CachedString1206());
                    }

                    await using Stream source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                    await using FileStream target = new FileStream(
                        tempPath,
                        FileMode.CreateNew,
                        FileAccess.Write,
                        FileShare.None,
                        BufferSize,
                        FileOptions.SequentialScan | FileOptions.Asynchronous);

                    byte[] buffer = new byte[BufferSize];
                    long total = 0L;
                    while (true)
                    {
                        int read = await source.ReadAsync(buffer.AsMemory(), cancellationToken).ConfigureAwait(false);
                        if (read <= 0)
                        {
                            break;
                        }

                        total += read;
                        // Stops as soon as the body grows past the expected size instead of
                        // writing the whole oversized response.
                        if (total > update.SizeBytes)
                        {
                            throw new InvalidDataException(StringTable.CachedString1207());
                        }

                        await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                        // Reported as a percentage, e.g. 50 MiB received of 200 MiB reports 25.
                        progress?.Report(total * 100.0 / update.SizeBytes);
                    }
                }

                // This check covers both download paths; a body that ends early leaves the length
                // short and fails here.
                if (new FileInfo(tempPath).Length != update.SizeBytes
                    || !string.Equals(await LauncherFiles.ComputeFileHashAsync(tempPath).ConfigureAwait(false), update.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(StringTable.CachedString1208());
                }

                // The cached file is replaced only after the new one has passed both checks.
                File.Move(tempPath, targetPath, overwrite: true);
                return targetPath;
            }
            finally
            {
                cacheLock?.Dispose();
            }
        }

        /// <summary>
        /// Makes up to three attempts, waiting 2 s and then 4 s between them. It retries on
        /// HttpRequestException and on cancellations not caused by the caller's token, such as
        /// HttpClient timeouts. A response is returned whatever its status code, so callers must
        /// check it themselves.
        /// </summary>
        private static async Task<HttpResponseMessage> GetWithRetryAsync(string url, CancellationToken cancellationToken)
        {
            Exception lastError = null;
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    return await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
                {
                    lastError = ex;
                }
                catch (HttpRequestException ex)
                {
                    lastError = ex;
                }

                if (attempt < 3)
                {
                    await Task.Delay(TimeSpan.FromSeconds(attempt * 2), cancellationToken).ConfigureAwait(false);
                }
            }

            // Reached only after the third failed attempt; the last exception is kept as the inner
            // exception.
            throw new HttpRequestException(StringTable.CachedString1203(), lastError);
        }

        /// <summary>Downloads the file as four ranged parts in parallel. Any failure deletes the
        /// partial file and makes the caller fall back to the single-stream path.</summary>
        private static async Task<bool> TryDownloadInPartsAsync(string url, string fileName, long expectedLength, IProgress<double> progress, CancellationToken cancellationToken)
        {
            if (expectedLength < ParallelThreshold)
            {
                return false;
            }

            try
            {
                // A buffer size of 1 turns off FileStream buffering, because the parts write
                // straight to the handle with RandomAccess.
                await using FileStream fileStream = new FileStream(
                    fileName,
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.Read,
                    1,
                    FileOptions.RandomAccess | FileOptions.Asynchronous);
                // Pre-sizing the file lets each part write at its own offset in any order.
                fileStream.SetLength(expectedLength);

                long totalWritten = 0L;
                // Ceiling division. For 100,000,001 bytes, partSize is 25,000,001 and the last
                // range is clamped to end at byte 100,000,000.
                long partSize = (expectedLength + PartCount - 1) / PartCount;
                // If any part throws, WhenAll faults and control goes to the catch below.
                await Task.WhenAll(Enumerable.Range(0, PartCount).Select(DownloadPartAsync)).ConfigureAwait(false);
                await fileStream.FlushAsync(cancellationToken).ConfigureAwait(false);
                return true;

                // Captures fileStream, partSize and totalWritten, which all four parts share.
                async Task DownloadPartAsync(int partIndex)
                {
                    long rangeStart = partIndex * partSize;
                    long rangeEnd = Math.Min(expectedLength - 1, rangeStart + partSize - 1);
                    // Skips a trailing part that the ceiling division could leave empty.
                    if (rangeStart > rangeEnd)
                    {
                        return;
                    }

                    using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Version = HttpVersion.Version20;
                    // Asks for HTTP/2 but accepts HTTP/1.1 if the server does not offer it.
                    request.VersionPolicy = HttpVersionPolicy.RequestVersionOrLower;
                    request.Headers.Range = new RangeHeaderValue(rangeStart, rangeEnd);
                    request.Headers.AcceptEncoding.ParseAdd(StringTable.CachedString1267());

                    using HttpResponseMessage response = await Http.SendAsync(
                        request,
                        HttpCompletionOption.ResponseHeadersRead,
                        cancellationToken).ConfigureAwait(false);

                    var range = response.Content.Headers.ContentRange;
                    // The server must reply 206 with exactly the requested range and total length.
                    // A plain 200 with the full body, or any shifted range, throws and leads to
                    // the single-stream fallback.
                    if (response.StatusCode != HttpStatusCode.PartialContent
                        || range?.From != rangeStart
                        || range.To != rangeEnd
                        || range.Length != expectedLength)
                    {
                        throw new IOException(StringTable.CachedString1268());
                    }

                    await using Stream contentStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                    byte[] buffer = new byte[BufferSize];
                    long offset = rangeStart;
                    while (offset <= rangeEnd)
                    {
                        // Caps each read at the bytes left in this range, e.g. 300 bytes remaining
                        // reads at most 300.
                        int toRead = (int)Math.Min(buffer.Length, rangeEnd - offset + 1);
                        int read = await contentStream.ReadAsync(buffer.AsMemory(0, toRead), cancellationToken).ConfigureAwait(false);
                        // A body that ends before rangeEnd is an error rather than a short part.
                        if (read == 0)
                        {
                            throw new EndOfStreamException(StringTable.CachedString1269());
                        }

                        // Positional writes on the shared handle avoid contention over one stream
                        // position between parts.
                        await RandomAccess.WriteAsync(fileStream.SafeFileHandle, buffer.AsMemory(0, read), offset, cancellationToken).ConfigureAwait(false);
                        offset += read;
                        // Interlocked because four parts add to the counter at once; reports may
                        // still arrive out of order.
                        long committed = Interlocked.Add(ref totalWritten, read);
                        progress?.Report(committed * 100.0 / expectedLength);
                    }

                    // One more byte after the range means the server sent more than it promised.
                    if (await contentStream.ReadAsync(new Memory<byte>(buffer, 0, 1), cancellationToken).ConfigureAwait(false) != 0)
                    {
                        throw new InvalidDataException(StringTable.CachedString1270());
                    }
                }
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch
                {
                }

                progress?.Report(0);
                return false;
            }
        }

        /// <summary>Verifies the installer against the update info, checks that the launcher directory is
        /// writable, keeps the verified installer open while starting it with the current process id
        /// and start time, the launcher path and the expected SHA-256, size and version, and then
        /// shuts the application down.</summary>
        public static void RunInstaller(string installerPath, UpdateManifest updateManifest)
        {
            // The update is checked again because this method is called separately from
            // GetPackageAsync.
            LauncherUpdateInfo update = UpdateSource.GetLauncherUpdate(updateManifest);
            update.Validate();
            if (!IsNewerThanCurrent(update))
            {
                throw new InvalidOperationException(StringTable.GetString733());
            }

            string currentProcessPath = Environment.ProcessPath
                ?? throw new InvalidOperationException(StringTable.GetString734());
            Updater.VerifyVersionPath(installerPath, update.Version);

            string updateDirectory = Path.GetDirectoryName(currentProcessPath)
                ?? throw new InvalidOperationException(StringTable.GetString735());
            try
            {
                // Creates and, through DeleteOnClose, removes a probe file next to the running
                // executable. Any failure to do so, including the name already existing because of
                // CreateNew, is reported as UnauthorizedAccessException.
                using var updateWriteLock = new FileStream(
                    Path.Combine(updateDirectory, StringTable.GetString736()),
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.None,
                    1,
                    FileOptions.DeleteOnClose);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                throw new UnauthorizedAccessException(StringTable.GetString737(), ex);
            }

            using Updater.LockedStream stagedExecutable = Updater.OpenVerifiedPackage(
                installerPath,
                update.Sha256,
                update.SizeBytes);

            using Process currentProcess = Process.GetCurrentProcess();
            // The installer receives the process id and UTC start-time ticks of this process, plus
            // its path and the expected hash, size and version. ArgumentList passes each value as
            // a separate argument without manual quoting.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(installerPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(installerPath),
                ArgumentList =
                {
                    StringTable.Text079(),
                    currentProcess.Id.ToString(),
                    currentProcess.StartTime.ToUniversalTime().Ticks.ToString(),
                    currentProcessPath,
                    update.Sha256,
                    update.SizeBytes.ToString(),
                    update.Version
                }
            };
            // Process.Start returns null when no new process was started.
            if (Process.Start(processStartInfo) is null)
            {
                throw new IOException(StringTable.GetString738());
            }

            // The locked installer stream and the process handle are disposed when the method
            // returns after Shutdown is requested.
            Application.Current.Shutdown();
        }

        static UpdateManager()
        {
            // Redirects are not followed and up to eight connections per server are allowed, which
            // leaves room for the four parallel parts.
            Http = new HttpClient(GatewayUrlRouter.CreateGatewayHandler(new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.All,
                ConnectTimeout = TimeSpan.FromSeconds(60),
                MaxConnectionsPerServer = 8,
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
            }))
            {
                // A request that hits this timeout surfaces as a cancellation without the caller's
                // token set, which GetWithRetryAsync retries.
                Timeout = TimeSpan.FromMinutes(10),
                DefaultRequestVersion = HttpVersion.Version20,
                DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower
            };
        }
    }
}
