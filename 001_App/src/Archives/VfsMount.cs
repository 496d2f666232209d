/*
 * Mounts a Dokan virtual filesystem over a fixed directory under the game root, serving the files
 * listed in a manifest from backing files under a cache root. It keeps a JSON manifest on disk
 * whose State records how far a session got, so a crashed run can be undone later. Create
 * validates the manifest and persists it with an initial state. The caller then binds the game
 * process and awaits WaitForMountAsync, which polls a readiness file and calls Mount once a marker
 * string appears. Mount moves the existing target aside, mounts onto an empty directory and rolls
 * back on failure. Dispose unmounts and then calls Recover, which deletes the session's
 * directories and renames the manifest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using App.Launcher;
using App.Strings;
using DokanNet;
using DokanNet.Logging;
using DokanNet.Native;

namespace App.Archives
{
    /// <summary>
    /// Owns one mount session. _mounted tells Dispose whether a Dokan instance must be torn down,
    /// and _disposed makes Dispose run once and makes later Mount calls throw.
    /// </summary>
    internal sealed class VfsMount : IDisposable
    {
        /// <summary>
        /// Public name for the manifest file; inside this class the manifest path always arrives as
        /// a parameter.
        /// </summary>
        public const string ManifestFileName = "protected-runtime-mods-vfs.json";

        /// <summary>
        /// Rewritten after every State change so that Recover can act on the last recorded step
        /// after a crash.
        /// </summary>
        private readonly string _manifestPath;
        private readonly string _gameRoot;
        private readonly string _dataDirectory;
        /// <summary>
        /// Equal to manifest.Target, which ValidateManifest has pinned to one fixed path under the
        /// game root.
        /// </summary>
        private readonly string _mountPoint;
        private readonly MountManifest _manifest;
        private Dokan? _dokan;
        private DokanInstance? _instance;
        private bool _disposed;
        private bool _mounted;

        /// <summary>
        /// Private: instances come only from Create, after the manifest has been validated and
        /// written to disk.
        /// </summary>
        private VfsMount(
            string manifestPath,
            string gameRoot,
            string dataDirectory,
            MountManifest manifest)
        {
            _manifestPath = manifestPath;
            _gameRoot = gameRoot;
            _dataDirectory = dataDirectory;
            _manifest = manifest;
            _mountPoint = manifest.Target;
        }

        public static VfsMount Create(
            MountManifest manifest,
            string gameRoot,
            string dataDirectory,
            string manifestPath)
        {
            if (!IsSupported())
            {
                throw new InvalidOperationException(StringTable.GetString643());
            }

            gameRoot = Path.GetFullPath(gameRoot);
            dataDirectory = Path.GetFullPath(dataDirectory);
            manifestPath = Path.GetFullPath(manifestPath);
            ValidateManifest(manifest, gameRoot, dataDirectory);

            // A manifest already on disk means an earlier session was never recovered; overwriting
            // it would lose that record, and Recover renames it away.
            if (File.Exists(manifestPath))
            {
                throw new IOException(StringTable.GetString644());
            }

            if (manifest.Files.Count == 0)
            {
                throw new InvalidDataException(StringTable.GetString645());
            }

            // The target must exist and hold at least one entry, because Mount moves this
            // directory aside into the cache root.
            if (!Directory.Exists(manifest.Target) || !Directory.EnumerateFileSystemEntries(manifest.Target).Any())
            {
                throw new IOException(StringTable.GetString646());
            }

            // The manifest is written with this state before anything on disk changes. In this
            // state Recover deletes the target recursively instead of attempting an unmount.
            manifest.State = StringTable.GetString647();
            WriteManifest(manifestPath, manifest);
            return new VfsMount(manifestPath, gameRoot, dataDirectory, manifest);
        }

        /// <summary>
        /// Passes only the process id to a static MirrorFileSystem method; nothing is stored on
        /// this instance.
        /// </summary>
        public void BindToProcess(Process process)
        {
            MirrorFileSystem.AllowProcess(process.Id);
        }

        /// <summary>
        /// Polls every 200 ms until the timeout. It throws as soon as the process exits and mounts
        /// once the readiness file is fresh and its tail holds the marker.
        /// </summary>
        public async Task WaitForMountAsync(Process process, TimeSpan timeout)
        {
            string readinessPath = Path.Combine(
                _gameRoot,
                StringTable.Text135(),
                StringTable.Text261(),
                StringTable.Text262(),
                StringTable.GetString656(),
                StringTable.CachedString1160());
            // notBefore is captured once, and the freshness check allows two seconds of slack: if
            // polling starts at time T, a file last written at T−1s counts while one written at
            // T−3s is ignored.
            DateTime notBefore = DateTime.UtcNow;
            DateTime deadline = notBefore + timeout;
            while (DateTime.UtcNow < deadline)
            {
                if (process.HasExited)
                {
                    throw new IOException(StringTable.CachedString1161());
                }

                if (File.Exists(readinessPath) &&
                    File.GetLastWriteTimeUtc(readinessPath) >= notBefore.AddSeconds(-2) &&
                    FileTailContains(readinessPath, StringTable.CachedString1162()))
                {
                    // Mount runs synchronously on the polling continuation; its exceptions reach
                    // the awaiting caller after its own rollback.
                    Mount();
                    return;
                }

                await Task.Delay(200).ConfigureAwait(false);
            }

            throw new TimeoutException(StringTable.CachedString1163());
        }

        private void Mount()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(StringTable.GetString648());
            }

            if (_mounted)
            {
                return;
            }

            // The original target is parked inside the cache root under a fixed name. Any leftover
            // at that path is deleted first so that Directory.Move does not fail on an existing
            // destination.
            string backingOwnerPath = Path.Combine(_manifest.CacheRoot, StringTable.GetString649());
            if (Directory.Exists(backingOwnerPath))
            {
                Directory.Delete(backingOwnerPath, true);
            }

            // Once the directory is moved away, the target path is recreated empty, because Dokan
            // mounts onto an empty folder.
            Directory.Move(_mountPoint, backingOwnerPath);
            Directory.CreateDirectory(_mountPoint);
            // This state is saved before Dokan starts, so a crash from here on leaves a record
            // that makes Recover try an unmount.
            _manifest.State = StringTable.GetString619();
            WriteManifest(_manifestPath, _manifest);

            try
            {
                // Failures writing the operation log are swallowed so that logging cannot stop the
                // mount.
                string operationLogPath = Path.Combine(_dataDirectory, StringTable.GetString650());
                try
                {
                    File.WriteAllText(
                        operationLogPath,
                        $"{DateTimeOffset.Now.ToString(StringTable.Text226())}{StringTable.GetString651()}{_manifest.Files.Count}{StringTable.GetString652()}{_manifest.Target}{Environment.NewLine}");
                }
                catch
                {
                }

                var operations = new MirrorFileSystem(
                    _manifest.Files,
                    _manifest.CacheRoot,
                    _gameRoot,
                    operationLogPath);
                _dokan = new Dokan(new NullLogger());
                _instance = DokanErrorGuard.Create<DokanInstance>(
                    _mountPoint,
                    () => new DokanInstanceBuilder(_dokan)
                        .ConfigureOptions(ConfigureOptions)
                        .Build(operations));
                // State advances only after Build returns, and _mounted is set only after that
                // state is on disk.
                _manifest.State = StringTable.GetString620();
                WriteManifest(_manifestPath, _manifest);
                _mounted = true;
                // The parked original is deleted once the mount is live. If DeleteOwnedDirectory
                // gives up, its exception lands in the catch below, which tears the fresh mount
                // down again.
                DeleteOwnedDirectory(backingOwnerPath);
            }
            catch
            {
                // Rollback is best effort. It removes the mount point and waits up to 5 seconds
                // for the filesystem to close; each teardown step ignores its own errors.
                try
                {
                    _dokan?.RemoveMountPoint(_mountPoint);
                    _instance?.WaitForFileSystemClosed(5000);
                }
                catch
                {
                }

                try { _instance?.Dispose(); } catch { }
                try { _dokan?.Dispose(); } catch { }
                _instance = null;
                _dokan = null;
                _mounted = false;

                try
                {
                    // Restoring drops any leftover reparse point and removes the mount point only
                    // if it is empty. It then moves the parked original back only if the target
                    // path is free.
                    RemoveStaleReparsePointSafely(_mountPoint);
                    if (Directory.Exists(_mountPoint) && !Directory.EnumerateFileSystemEntries(_mountPoint).Any())
                    {
                        Directory.Delete(_mountPoint, false);
                    }

                    if (Directory.Exists(backingOwnerPath) && !Directory.Exists(_mountPoint))
                    {
                        Directory.Move(backingOwnerPath, _mountPoint);
                    }

                    // State returns to the initial value so that Recover handles the target as in
                    // Create.
                    _manifest.State = StringTable.GetString647();
                    WriteManifest(_manifestPath, _manifest);
                }
                catch
                {
                }

                // Rethrows the original failure, not any error hit during rollback.
                throw;
            }
        }

        /// <summary>
        /// Reads at most the last 65536 bytes, sharing read/write/delete so the writer can keep the
        /// file open. A 100000-byte file is read from position 34464. Any error returns false, so
        /// the poll simply tries again.
        /// </summary>
        private static bool FileTailContains(string path, string value)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                stream.Position = Math.Max(0, stream.Length - 65536);
                using var reader = new StreamReader(stream);
                return reader.ReadToEnd().Contains(value, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Up to 30 attempts 100 ms apart (about 3 seconds), retrying only IO and access errors;
        /// other exceptions propagate at once. A path that no longer exists counts as success.
        /// </summary>
        private static void DeleteOwnedDirectory(string path)
        {
            Exception? lastException = null;
            for (int attempt = 0; attempt < 30; attempt++)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }

                    return;
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    lastException = exception;
                    System.Threading.Thread.Sleep(100);
                }
            }

            throw new IOException(StringTable.GetString653(), lastException);
        }

        /// <summary>
        /// Marks itself disposed first. The nested finally blocks dispose both the instance and the
        /// Dokan handle even if unmounting throws, but then the exception propagates and Recover is
        /// not reached.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_mounted)
            {
                try
                {
                    _dokan?.RemoveMountPoint(_mountPoint);
                    _instance?.WaitForFileSystemClosed(5000);
                }
                finally
                {
                    try { _instance?.Dispose(); }
                    finally { _dokan?.Dispose(); }
                }
            }

            Recover(_manifestPath, _gameRoot, _dataDirectory);
        }

        /// <summary>
        /// Static, so it can run without an instance. It returns silently when no manifest exists
        /// and otherwise validates the manifest against the given roots before deleting anything.
        /// </summary>
        public static void Recover(string manifestPath, string gameRoot, string dataDirectory)
        {
            manifestPath = Path.GetFullPath(manifestPath);
            if (!File.Exists(manifestPath))
            {
                return;
            }

            gameRoot = Path.GetFullPath(gameRoot);
            dataDirectory = Path.GetFullPath(dataDirectory);
            MountManifest manifest = JsonSerializer.Deserialize<MountManifest>(File.ReadAllText(manifestPath))
                ?? throw new InvalidDataException(StringTable.GetString654());
            ValidateManifest(manifest, gameRoot, dataDirectory);

            // Only the two later states attempt a Dokan unmount; the initial state was recorded
            // before any mount existed.
            if (manifest.State == StringTable.GetString620() || manifest.State == StringTable.GetString619())
            {
                TryUnmountRecordedMount(manifest.Target);
            }

            RemoveStaleReparsePointSafely(manifest.Target);

            if (Directory.Exists(manifest.Target))
            {
                // In the initial state the target is deleted with its contents. In later states
                // the target should be an empty mount point, so any content throws and leaves the
                // manifest in place for another attempt.
                if (manifest.State == StringTable.GetString647())
                {
                    Directory.Delete(manifest.Target, true);
                }
                else
                {
                    if (Directory.EnumerateFileSystemEntries(manifest.Target).Any())
                    {
                        throw new IOException(StringTable.GetString655());
                    }

                    Directory.Delete(manifest.Target, false);
                }
            }

            // The parked original and then the whole cache root are removed.
            string sessionMount = Path.Combine(manifest.CacheRoot, StringTable.GetString649());
            if (Directory.Exists(sessionMount))
            {
                Directory.Delete(sessionMount, true);
            }

            if (Directory.Exists(manifest.CacheRoot))
            {
                Directory.Delete(manifest.CacheRoot, true);
            }
            // The manifest is renamed with a random GUID suffix instead of being deleted, so
            // Create and Recover no longer find it. Move is called with overwrite false.
            File.Move(manifestPath, manifestPath + StringTable.Text027() + Guid.NewGuid().ToString(StringTable.Text094()) + StringTable.GetString628(), false);
        }

        /// <summary>
        /// Rejects manifests whose target differs from the fixed path (compared normalized and
        /// case-insensitively) or whose cache root is not strictly inside the data directory's
        /// cache folder.
        /// </summary>
        private static void ValidateManifest(
            MountManifest manifest,
            string gameRoot,
            string dataDirectory)
        {
            string expectedTarget = Path.GetFullPath(Path.Combine(
                gameRoot,
                StringTable.Text135(),
                StringTable.Text261(),
                StringTable.Text262(),
                StringTable.GetString656(),
                StringTable.GetString657()));
            if (!Path.GetFullPath(manifest.Target).Equals(expectedTarget, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(StringTable.GetString658());
            }

            // The trailing separator makes the check strict: with prefix C:\d\c\, a root of
            // C:\d\cx fails, and so does C:\d\c itself.
            string cachePrefix = Path.GetFullPath(Path.Combine(dataDirectory, StringTable.Text283())) + Path.DirectorySeparatorChar;
            string fullBackingPath = Path.GetFullPath(manifest.CacheRoot);
            if (!fullBackingPath.StartsWith(cachePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(StringTable.GetString659());
            }

            // Each file needs a non-empty normalized path that is unique ignoring case, a
            // non-negative size and a 64-character hash (the hex length of SHA-256). For example,
            // "mods/a.txt" and "\MODS\A.TXT" collide.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (FileRecord entry in manifest.Files)
            {
                string relativePath = NormalizeRelativePath(entry.RelativePath);
                if (relativePath.Length == 0 ||
                    !seen.Add(relativePath) ||
                    entry.SizeBytes < 0 ||
                    entry.Sha256.Length != 64)
                {
                    throw new InvalidDataException(StringTable.GetString660());
                }

                // Each backing file must exist and lie strictly inside the cache root.
                string backingPath = Path.GetFullPath(entry.EncryptedPath);
                string instancePrefix = fullBackingPath + Path.DirectorySeparatorChar;
                if (!backingPath.StartsWith(instancePrefix, StringComparison.OrdinalIgnoreCase) || !File.Exists(backingPath))
                {
                    throw new InvalidDataException(StringTable.GetString661());
                }
            }
        }

        internal static string NormalizeRelativePath(string relativePath)
        {
            // Converts forward slashes and trims outer backslashes, so "/mods/x.dds/" becomes
            // "mods\x.dds"; an empty result returns early.
            relativePath = relativePath.Replace('/', '\\').Trim('\\');
            if (relativePath.Length == 0)
            {
                return StringTable.Text017();
            }

            // A colon is rejected, which covers drive-qualified and alternate-data-stream names,
            // as are rooted paths and the Text028 substring.
            if (relativePath.Contains(StringTable.Text028(), StringComparison.Ordinal) ||
                relativePath.Contains(':') ||
                Path.IsPathRooted(relativePath))
            {
                throw new InvalidDataException(StringTable.GetString662());
            }

            return relativePath;
        }

        private static bool IsSupported()
        {
            return DokanInstaller.IsInstalled();
        }

        /// <summary>
        /// Writes a sibling temp file and then moves it over the target with overwrite, so the
        /// manifest is replaced by a rename instead of being left half-written.
        /// </summary>
        private static void WriteManifest(string path, MountManifest manifest)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            string temp = path + StringTable.Text132();
            File.WriteAllText(temp, JsonSerializer.Serialize(manifest));
            File.Move(temp, path, true);
        }

        /// <summary>
        /// Uses a throwaway Dokan handle and ignores Dokan and image-format errors. When Dokan is
        /// not installed it does nothing.
        /// </summary>
        private static void TryUnmountRecordedMount(string mountPoint)
        {
            if (!IsSupported())
            {
                return;
            }

            try
            {
                using Dokan admin = new Dokan(new NullLogger());
                admin.RemoveMountPoint(mountPoint);
            }
            catch (DokanException)
            {
            }
            catch (BadImageFormatException)
            {
            }
        }

        /// <summary>
        /// Up to 50 attempts 100 ms apart (about 5 seconds). A reparse point is removed with a
        /// non-recursive delete. Otherwise it reads one entry to confirm the directory can be
        /// listed and returns; a plain file fails that listing every time and ends in the final
        /// throw.
        /// </summary>
        private static void RemoveStaleReparsePointSafely(string path)
        {
            Exception? lastException = null;
            for (int attempt = 0; attempt < 50; attempt++)
            {
                try
                {
                    if (!Directory.Exists(path) && !File.Exists(path))
                    {
                        return;
                    }

                    if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
                    {
                        Directory.Delete(path, false);
                        return;
                    }

                    using IEnumerator<string> entries = Directory.EnumerateFileSystemEntries(path).GetEnumerator();
                    entries.MoveNext();
                    return;
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    lastException = exception;
                    System.Threading.Thread.Sleep(100);
                }
            }

            throw new IOException(StringTable.GetString663(), lastException);
        }

        /// <summary>
        /// Restricts the mount to the current session and gives Dokan a 30-second timeout per
        /// request.
        /// </summary>
        private void ConfigureOptions(DOKAN_OPTIONS options)
        {
            options.MountPoint = _mountPoint;
            options.Options = DokanOptions.CurrentSession;
            options.TimeOut = TimeSpan.FromSeconds(30);
        }
    }
}
