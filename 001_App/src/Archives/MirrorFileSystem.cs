/*
 * Serves a fixed set of packaged files, each stored as an encrypted container under the package's
 * archive folder, as a read-only Dokan volume. Other paths go to a scratch folder under the state
 * root, unless scratch is disabled. Each constructor builds _entries, a map from path keys to
 * FileRecord values, and derives _directories from those keys, so packaged paths and their folders
 * are answered without touching the disk. CreateFile checks the calling process and puts either a
 * decrypting reader or a scratch FileStream into info.Context. ReadFile, WriteFile and
 * SetEndOfFile reuse that context, and Cleanup and CloseFile dispose it. Refused or failed access
 * to packaged entries is written to an audit log that holds a hash of the path rather than the
 * path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using App.Launcher;
using App.Strings;
using DokanNet;
using SecureBuffers;
using FileAccess = DokanNet.FileAccess;

namespace App.Archives;

// Dokan filesystem exposing packaged entries read-only to the game process, backed by a writable scratch folder.
internal sealed class MirrorFileSystem : IDokanOperations, IDisposable
{
    /// <summary>
    /// Static, so it is shared by every instance, and seeded with this process's own id. Ids are
    /// only ever added, by AllowProcess and by IsTrustedProcess once a process passes its checks;
    /// nothing in this class removes one.
    /// </summary>
    private static readonly HashSet<int> AllowedPids = new HashSet<int> { Environment.ProcessId };
    /// <summary>
    /// Every read and write of AllowedPids takes this lock, because HashSet is not safe for
    /// concurrent callbacks.
    /// </summary>
    private static readonly object AllowedPidsLock = new object();

    /// <summary>
    /// Keys are the StringTable.GetString632 value followed by a backslash-separated relative path,
    /// compared case-insensitively against the fileName that Dokan passes in.
    /// </summary>
    private readonly Dictionary<string, FileRecord> _entries;
    /// <summary>
    /// Holds every ancestor folder of every entry key, plus the GetString632 value that the
    /// callbacks treat as the volume's top path.
    /// </summary>
    private readonly HashSet<string> _directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { StringTable.GetString632() };
    /// <summary>
    /// Full game root with exactly one trailing separator, so the StartsWith test in
    /// IsTrustedProcess accepts only paths inside the folder: a root of C:\Game becomes C:\Game\,
    /// so C:\GameX\run.exe fails.
    /// </summary>
    private readonly string _gameRootPrefix;
    private readonly string _scratchRoot;
    /// <summary>
    /// Has the same trailing separator as _gameRootPrefix, so a sibling folder whose name only
    /// begins with the scratch folder's name does not pass ResolveScratchPath.
    /// </summary>
    private readonly string _scratchRootPrefix;
    private readonly string _auditLogPath;
    private readonly object _auditLock = new object();
    /// <summary>
    /// Sentinel placed in info.Context for directory handles. IsDirectoryAccessAllowed accepts any
    /// handle that carries it, and because it is not IDisposable, ReleaseContext leaves it in
    /// place.
    /// </summary>
    private readonly object _directoryContext = new object();
    /// <summary>
    /// Fixed timestamp reported for every packaged file and virtual directory.
    /// </summary>
    private readonly DateTime _mountedAt = DateTime.UtcNow;
    /// <summary>
    /// Null when the first constructor is used; when set, it alone decides trust and revocation.
    /// </summary>
    private readonly IProcessMonitor _processMonitor;
    /// <summary>
    /// Null in the first constructor, which makes OpenEntryReader fall back to EncryptedFile.
    /// </summary>
    private readonly SecureBufferHandle _keyHandle;
    private readonly bool _scratchDisabled;

    /// <summary>
    /// Takes the FileRecords as given: there is no key handle and no process monitor, scratch stays
    /// enabled, and the containers are not checked for existence. Two records that normalize to the
    /// same key make ToDictionary throw.
    /// </summary>
    public MirrorFileSystem(IEnumerable<FileRecord> entries, string stateRoot, string gameRoot, string auditLogPath)
    {
        _gameRootPrefix = Path.GetFullPath(gameRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        _auditLogPath = Path.GetFullPath(auditLogPath);
        _scratchRoot = Path.GetFullPath(Path.Combine(stateRoot, StringTable.GetString664()));
        Directory.CreateDirectory(_scratchRoot);
        _scratchRootPrefix = _scratchRoot + Path.DirectorySeparatorChar;
        _entries = entries.ToDictionary(
            e => StringTable.GetString632() + VfsMount.NormalizeRelativePath(e.RelativePath),
            StringComparer.OrdinalIgnoreCase);
        RegisterParentDirectories();
    }

    /// <summary>
    /// Validates the manifest before anything else, and requires a key handle.
    /// </summary>
    public MirrorFileSystem(PackageManifest manifest, string packageRoot, string stateRoot, string gameRoot, string auditLogPath, IProcessMonitor processMonitor, SecureBufferHandle keyHandle)
    {
        manifest.Validate();
        if (keyHandle == null)
            throw new CryptographicException(StringTable.GetString665());

        _gameRootPrefix = Path.GetFullPath(gameRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        _auditLogPath = Path.GetFullPath(auditLogPath);
        _processMonitor = processMonitor;
        // Scratch is off when the manifest lists no writable paths or allows zero scratch bytes;
        // ResolveScratchPath then returns null for every path.
        _scratchDisabled = manifest.WritablePaths.Count == 0 || manifest.ScratchLimitBytes == 0;
        _scratchRoot = Path.GetFullPath(Path.Combine(stateRoot, StringTable.GetString664()));
        // The scratch folder is created even when scratch is disabled.
        Directory.CreateDirectory(_scratchRoot);
        _scratchRootPrefix = _scratchRoot + Path.DirectorySeparatorChar;

        string archiveRoot = Path.GetFullPath(Path.Combine(packageRoot, StringTable.GetString666()));
        // Keys come from the manifest path with '/' turned into '\'. Two files whose paths differ
        // only by case collide, and ToDictionary throws.
        _entries = manifest.Files.ToDictionary(
            f => StringTable.GetString632() + f.RelativePath.Replace('/', '\\'),
            f => new FileRecord
            {
                RelativePath = f.RelativePath,
                EncryptedPath = Path.Combine(archiveRoot, f.ContainerId),
                SizeBytes = f.SizeBytes,
                Sha256 = f.Sha256
            },
            StringComparer.OrdinalIgnoreCase);

        // Every container must exist at mount time, so a missing file fails the constructor
        // instead of a later read.
        foreach (FileRecord entry in _entries.Values)
        {
            if (!File.Exists(entry.EncryptedPath))
                throw new FileNotFoundException(StringTable.GetString667());
        }

        RegisterParentDirectories();
        // Chain is called only after every check has passed, so a constructor that throws never
        // calls it.
        _keyHandle = keyHandle.Chain();
    }

    /// <summary>
    /// Mounts only the files that lie under mountPrefix and strips that prefix from their keys.
    /// Scratch is always disabled in this mode.
    /// </summary>
    public MirrorFileSystem(IEnumerable<PackageFile> files, string mountPrefix, string packageRoot, string stateRoot, string gameRoot, string auditLogPath, IProcessMonitor processMonitor, SecureBufferHandle keyHandle)
    {
        if (keyHandle == null)
            throw new CryptographicException(StringTable.GetString668());

        // The prefix is normalized and its trailing '/' characters are trimmed, then the
        // StringTable.Text126 value is appended, so it always has one fixed ending to compare
        // against and cut off.
        mountPrefix = ManifestSerializer.NormalizeRelativePath(mountPrefix).TrimEnd('/') + StringTable.Text126();
        _gameRootPrefix = Path.GetFullPath(gameRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        _auditLogPath = Path.GetFullPath(auditLogPath);
        _processMonitor = processMonitor;
        _scratchDisabled = true;
        _scratchRoot = Path.GetFullPath(Path.Combine(stateRoot, StringTable.GetString664()));
        Directory.CreateDirectory(_scratchRoot);
        _scratchRootPrefix = _scratchRoot + Path.DirectorySeparatorChar;

        string archiveRoot = Path.GetFullPath(Path.Combine(packageRoot, StringTable.GetString666()));
        _entries = new Dictionary<string, FileRecord>(StringComparer.OrdinalIgnoreCase);
        foreach (PackageFile file in files)
        {
            string normalized = ManifestSerializer.NormalizeRelativePath(file.RelativePath);
            // A file outside the prefix aborts the whole mount rather than being skipped.
            if (!normalized.StartsWith(mountPrefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(StringTable.GetString669());

            string relative = normalized.Substring(mountPrefix.Length);
            // A file whose path equals the prefix itself would leave an empty name, so it is
            // rejected.
            if (relative.Length == 0)
                throw new InvalidDataException(StringTable.GetString670());

            string key = StringTable.GetString632() + relative.Replace('/', '\\');
            var record = new FileRecord
            {
                RelativePath = file.RelativePath,
                EncryptedPath = Path.Combine(archiveRoot, file.ContainerId),
                SizeBytes = file.SizeBytes,
                Sha256 = file.Sha256
            };
            // TryAdd rejects two files that map to one case-insensitive key, such as Data/A.bin
            // and data/a.bin.
            if (!_entries.TryAdd(key, record))
                throw new InvalidDataException(StringTable.GetString671());
        }

        foreach (FileRecord entry in _entries.Values)
        {
            if (!File.Exists(entry.EncryptedPath))
                throw new FileNotFoundException(StringTable.GetString672());
        }

        RegisterParentDirectories();
        _keyHandle = keyHandle.Chain();
    }

    /// <summary>
    /// Adds to the static set, so the pid becomes trusted in every instance that has no process
    /// monitor.
    /// </summary>
    public static void AllowProcess(int pid) { lock (AllowedPidsLock) AllowedPids.Add(pid); }

    /// <summary>
    /// Walks each key upward through GetParent and adds each ancestor. For a key ending in
    /// a\b\c.dat it adds the key cut at b, then the key cut at a, and stops when GetParent returns
    /// the GetString632 value. GetParent returns that value once no backslash is left past position
    /// 0, so the loop always ends.
    /// </summary>
    private void RegisterParentDirectories()
    {
        foreach (string key in _entries.Keys)
        {
            string parent = key;
            while ((parent = GetParent(parent)) != StringTable.GetString632())
                _directories.Add(parent);
        }
    }

    /// <summary>
    /// Checks run in order: a process monitor, if present, decides alone. Otherwise the cached pid
    /// set is tried. Otherwise the process is inspected, and it is cached on success. Any
    /// exception, for example because the process has exited or its module cannot be read, counts
    /// as untrusted.
    /// </summary>
    private bool IsTrustedProcess(IDokanFileInfo info)
    {
        if (_processMonitor != null)
            return _processMonitor.Contains(info.ProcessId);

        lock (AllowedPidsLock)
        {
            if (AllowedPids.Contains(info.ProcessId))
                return true;
        }

        try
        {
            using (Process process = Process.GetProcessById(info.ProcessId))
            {
                string name = process.ProcessName;
                // The process name must equal one of the two StringTable values exactly, which is
                // a case-sensitive comparison.
                if (name != StringTable.Text135() && name != StringTable.Text237())
                    return false;

                // When the main module or its file name is null, the Text017 value is used
                // instead, and the prefix test decides.
                string exePath = Path.GetFullPath(process.MainModule?.FileName ?? StringTable.Text017());
                if (!exePath.StartsWith(_gameRootPrefix, StringComparison.OrdinalIgnoreCase))
                    return false;

                // After this, the pid is trusted without being inspected again.
                lock (AllowedPidsLock)
                    AllowedPids.Add(info.ProcessId);
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Treats process ids 0 and 4 as system processes. This is used only for directory access and
    /// for metadata of packaged entries, never to open or read their contents.
    /// </summary>
    private bool IsSystemProcess(IDokanFileInfo info)
    {
        int pid = info.ProcessId;
        return pid == 0 || pid == 4;
    }

    /// <summary>
    /// A handle that CreateFile already opened as a directory passes without the process checks
    /// running again.
    /// </summary>
    private bool IsDirectoryAccessAllowed(IDokanFileInfo info)
    {
        return info.Context == _directoryContext || IsTrustedProcess(info) || IsSystemProcess(info);
    }

    /// <summary>
    /// Without a process monitor, access is never revoked.
    /// </summary>
    private bool IsAccessRevoked()
    {
        return _processMonitor?.IsRevoked ?? false;
    }

    /// <summary>
    /// Uses index &gt; 0, so a path whose only backslash is at position 0, or that has no
    /// backslash, maps to the GetString632 value.
    /// </summary>
    private static string GetParent(string path)
    {
        int index = path.LastIndexOf('\\');
        if (index > 0)
            return path.Substring(0, index);
        return StringTable.GetString632();
    }

    /// <summary>
    /// Returns the text after the last backslash, or the whole path when there is none.
    /// </summary>
    private static string GetName(string path)
    {
        int index = path.LastIndexOf('\\');
        if (index >= 0)
            return path.Substring(index + 1);
        return path;
    }

    /// <summary>
    /// Maps a volume path into the scratch folder. It returns null when scratch is off or when the
    /// resolved path leaves the folder: \..\x trims to ..\x, GetFullPath resolves that above the
    /// scratch root, the prefix test fails, and the result is null.
    /// </summary>
    private string ResolveScratchPath(string fileName)
    {
        if (_scratchDisabled)
            return null;

        string relative = fileName.TrimStart('\\').Replace('\\', Path.DirectorySeparatorChar);
        string fullPath = Path.GetFullPath(Path.Combine(_scratchRoot, relative));
        if (fullPath != _scratchRoot && !fullPath.StartsWith(_scratchRootPrefix, StringComparison.OrdinalIgnoreCase))
            return null;
        return fullPath;
    }

    /// <summary>
    /// The caller owns the returned reader and must dispose it, either directly or through
    /// ReleaseContext.
    /// </summary>
    private IStreamReader OpenEntryReader(FileRecord entry)
    {
        if (_keyHandle != null)
            return ArchiveFile.OpenStreamReader(entry.EncryptedPath, _keyHandle, entry.SizeBytes);
        return EncryptedFile.OpenReader(entry.EncryptedPath, entry.RelativePath, entry.SizeBytes);
    }

    /// <summary>
    /// Releases only the key handle; readers and streams held by open handles are freed through
    /// Cleanup and CloseFile.
    /// </summary>
    public void Dispose()
    {
        _keyHandle?.Dispose();
    }

    /// <summary>
    /// Calls Release on the key handle instead of disposing it. It does nothing for instances built
    /// without a key handle.
    /// </summary>
    internal void FlushCache()
    {
        _keyHandle?.Release();
    }

    /// <summary>
    /// Disposes the reader or stream that an open handle holds. The directory sentinel is not
    /// IDisposable and stays. Clearing Context makes the second of Cleanup and CloseFile a no-op.
    /// </summary>
    private static void ReleaseContext(IDokanFileInfo info)
    {
        if (info.Context is IDisposable disposable)
        {
            disposable.Dispose();
            info.Context = null;
        }
    }

    /// <summary>
    /// Each line holds the time, the kind, the pid, the first 12 hex characters of the SHA-256 of
    /// the UTF-8 path, and the detail. The lock keeps concurrent lines from interleaving, and the
    /// folder is recreated in case it was removed. Every failure is swallowed, so logging never
    /// changes the result of a filesystem call.
    /// </summary>
    private void Audit(string kind, string fileName, IDokanFileInfo info, string detail)
    {
        try
        {
            string pathHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fileName))).Substring(0, 12);
            lock (_auditLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_auditLogPath));
                string line = DateTimeOffset.Now.ToString(StringTable.Text226())
                    + StringTable.Text227() + kind
                    + StringTable.GetString673() + info.ProcessId
                    + StringTable.GetString674() + pathHash
                    + StringTable.Text227() + detail
                    + Environment.NewLine;
                File.AppendAllText(_auditLogPath, line);
            }
        }
        catch
        {
        }
    }

    public NtStatus CreateFile(string fileName, FileAccess access, FileShare share, FileMode mode, FileOptions options, FileAttributes attributes, IDokanFileInfo info)
    {
        // The top path is always a directory, for any mode.
        if (fileName == StringTable.GetString632())
        {
            if (!IsDirectoryAccessAllowed(info))
                return DokanResult.AccessDenied;
            info.IsDirectory = true;
            info.Context = _directoryContext;
            return DokanResult.Success;
        }

        // Virtual directories already exist, so only CreateNew fails. Every other mode succeeds
        // without creating anything.
        if (_directories.Contains(fileName))
        {
            if (!IsDirectoryAccessAllowed(info))
                return DokanResult.AccessDenied;
            info.IsDirectory = true;
            info.Context = _directoryContext;
            return mode != FileMode.CreateNew ? DokanResult.Success : DokanResult.FileExists;
        }

        // Paths that are not packaged need a trusted caller before scratch is looked at. Packaged
        // paths skip this check and meet the audited check below.
        if (!_entries.ContainsKey(fileName) && !IsTrustedProcess(info))
            return DokanResult.AccessDenied;

        if (_entries.TryGetValue(fileName, out FileRecord entry))
        {
            // Unlike the check above, a refusal here is logged.
            if (!IsTrustedProcess(info))
            {
                Audit(StringTable.GetString675(), fileName, info, StringTable.Text017());
                return DokanResult.AccessDenied;
            }

            // Opening is read-only: any mode other than Open, or any write-type right, is refused.
            // For example, OpenOrCreate with read access alone is still denied.
            const FileAccess writeMask = FileAccess.WriteData | FileAccess.AppendData | FileAccess.Delete | FileAccess.GenericWrite;
            if (mode != FileMode.Open || (access & writeMask) != 0)
            {
                Audit(StringTable.GetString676(), fileName, info, StringTable.Text017());
                return DokanResult.AccessDenied;
            }

            try
            {
                // The reader lives in the handle until Cleanup or CloseFile, so ReadFile can reuse
                // it without opening the container again.
                info.Context = OpenEntryReader(entry);
                return DokanResult.Success;
            }
            catch (Exception ex)
            {
                // Only the exception's type name is logged, not its message.
                Audit(StringTable.GetString677(), fileName, info, ex.GetType().Name);
                return NtStatus.InternalError;
            }
        }

        // When scratch is disabled, this refuses every path that is not packaged.
        string scratchPath = ResolveScratchPath(fileName);
        if (scratchPath == null)
            return DokanResult.AccessDenied;
        // Revocation blocks new scratch handles here; reads of packaged entries are checked in
        // ReadFile instead.
        if (IsAccessRevoked())
            return DokanResult.AccessDenied;

        try
        {
            if ((attributes & FileAttributes.Directory) != 0 || info.IsDirectory)
            {
                if (mode == FileMode.Open && !Directory.Exists(scratchPath))
                    return DokanResult.PathNotFound;
                if (mode == FileMode.CreateNew && Directory.Exists(scratchPath))
                    return DokanResult.FileExists;
                // CreateDirectory does nothing for an existing folder, so Open, Create and
                // OpenOrCreate of an existing folder all succeed.
                Directory.CreateDirectory(scratchPath);
                info.IsDirectory = true;
                return DokanResult.Success;
            }

            if (mode == FileMode.Open && !File.Exists(scratchPath))
                return DokanResult.FileNotFound;

            // Parent folders are created so a file can be placed under a virtual directory that
            // has no scratch folder yet.
            Directory.CreateDirectory(Path.GetDirectoryName(scratchPath));
            // FileShare.Delete is added so DeleteFile or MoveFile on this path is not blocked
            // while the handle is open.
            info.Context = new FileStream(scratchPath, mode, System.IO.FileAccess.ReadWrite, share | FileShare.Delete);
            return DokanResult.Success;
        }
        catch (UnauthorizedAccessException)
        {
            return DokanResult.AccessDenied;
        }
        catch (IOException)
        {
            // Every IOException other than the one above, including those not caused by sharing,
            // is reported as a sharing violation.
            return DokanResult.SharingViolation;
        }
    }

    public void Cleanup(string fileName, IDokanFileInfo info)
    {
        ReleaseContext(info);
    }

    public void CloseFile(string fileName, IDokanFileInfo info)
    {
        ReleaseContext(info);
    }

    public NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, IDokanFileInfo info)
    {
        bytesRead = 0;
        // A negative offset is rejected before any reader or stream is touched.
        if (offset < 0)
            return DokanResult.InvalidParameter;
        if (IsAccessRevoked())
            return DokanResult.AccessDenied;

        try
        {
            if (_entries.TryGetValue(fileName, out FileRecord entry))
            {
                // A reader left by CreateFile means the handle already passed the trust check.
                // Without one, the caller is checked now and gets a reader that is opened and
                // disposed within this call.
                IStreamReader reader = info.Context as IStreamReader;
                bool ownsReader = reader == null;
                if (ownsReader && !IsTrustedProcess(info))
                {
                    Audit(StringTable.GetString678(), fileName, info, StringTable.Text017());
                    return DokanResult.AccessDenied;
                }
                if (reader == null)
                    reader = OpenEntryReader(entry);

                try
                {
                    // IsAccessRevoked is passed as a delegate, so ReadGuarded can consult
                    // revocation itself.
                    bytesRead = SecureRead.ReadGuarded(reader, offset, buffer, IsAccessRevoked);
                    return DokanResult.Success;
                }
                finally
                {
                    if (ownsReader)
                        reader.Dispose();
                }
            }

            // Scratch files use the handle's stream, or, when the handle has none, a read-only
            // stream that is opened only for this call.
            FileStream stream = info.Context as FileStream;
            bool ownsStream = stream == null;
            if (stream == null)
            {
                string scratchPath = ResolveScratchPath(fileName);
                if (scratchPath == null || !File.Exists(scratchPath))
                    return DokanResult.FileNotFound;
                stream = new FileStream(scratchPath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }

            try
            {
                // Setting Position and then reading are two separate steps; the lock keeps two
                // reads on one handle from moving each other's position in between.
                lock (stream)
                {
                    stream.Position = offset;
                    // Reads at most buffer.Length bytes. At or past the end of the file, bytesRead
                    // is 0 and the result is still Success.
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                }
                return DokanResult.Success;
            }
            finally
            {
                if (ownsStream)
                    stream.Dispose();
            }
        }
        catch (UnauthorizedAccessException)
        {
            return DokanResult.AccessDenied;
        }
        catch (ObjectDisposedException)
        {
            return DokanResult.AccessDenied;
        }
        catch (InvalidDataException ex)
        {
            Audit(StringTable.GetString679(), fileName, info, ex.GetType().Name);
            return NtStatus.InternalError;
        }
        catch (IOException ex)
        {
            Audit(StringTable.GetString680(), fileName, info, ex.GetType().Name);
            return DokanResult.Error;
        }
        catch (Exception ex)
        {
            Audit(StringTable.GetString681(), fileName, info, ex.GetType().Name);
            return NtStatus.InternalError;
        }
    }

    public NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, IDokanFileInfo info)
    {
        // Starts every answer with the mount time as its timestamps, which scratch items then
        // overwrite.
        fileInfo = new FileInformation
        {
            FileName = fileName,
            CreationTime = _mountedAt,
            LastAccessTime = _mountedAt,
            LastWriteTime = _mountedAt
        };

        if (fileName == StringTable.GetString632())
        {
            if (!IsDirectoryAccessAllowed(info))
                return DokanResult.AccessDenied;
            fileInfo.Attributes = FileAttributes.ReadOnly | FileAttributes.Directory;
            return DokanResult.Success;
        }

        if (_directories.Contains(fileName))
        {
            if (!IsDirectoryAccessAllowed(info))
                return DokanResult.AccessDenied;
            fileInfo.Attributes = FileAttributes.ReadOnly | FileAttributes.Directory;
            return DokanResult.Success;
        }

        if (_entries.TryGetValue(fileName, out FileRecord entry))
        {
            // A packaged entry's metadata is allowed when the handle holds a reader, or the caller
            // is trusted or a system process. The reported length is the manifest's SizeBytes, not
            // the size of the container.
            if (!(info.Context is IStreamReader) && !IsTrustedProcess(info) && !IsSystemProcess(info))
                return DokanResult.AccessDenied;
            fileInfo.Attributes = FileAttributes.ReadOnly;
            fileInfo.Length = entry.SizeBytes;
            return DokanResult.Success;
        }

        string scratchPath = ResolveScratchPath(fileName);
        // A scratch folder is checked before a scratch file.
        if (scratchPath != null && Directory.Exists(scratchPath))
        {
            var directory = new DirectoryInfo(scratchPath);
            fileInfo.Attributes = directory.Attributes;
            fileInfo.CreationTime = directory.CreationTime;
            fileInfo.LastAccessTime = directory.LastAccessTime;
            fileInfo.LastWriteTime = directory.LastWriteTime;
            return DokanResult.Success;
        }

        if (scratchPath != null && File.Exists(scratchPath))
        {
            var file = new FileInfo(scratchPath);
            fileInfo.Attributes = file.Attributes;
            fileInfo.Length = file.Length;
            fileInfo.CreationTime = file.CreationTime;
            fileInfo.LastAccessTime = file.LastAccessTime;
            fileInfo.LastWriteTime = file.LastWriteTime;
            return DokanResult.Success;
        }

        return DokanResult.FileNotFound;
    }

    /// <summary>
    /// Builds the listing in three passes: scratch items, then virtual subdirectories, then
    /// packaged files. A name already present is skipped, so a scratch item wins over a packaged
    /// one of the same name.
    /// </summary>
    public NtStatus FindFiles(string fileName, out IList<FileInformation> files, IDokanFileInfo info)
    {
        files = new List<FileInformation>();
        if (!IsDirectoryAccessAllowed(info))
            return DokanResult.AccessDenied;

        string scratchPath = ResolveScratchPath(fileName);
        // The path must be a virtual directory or an existing scratch folder.
        if (!_directories.Contains(fileName) && (scratchPath == null || !Directory.Exists(scratchPath)))
            return DokanResult.PathNotFound;

        if (scratchPath != null && Directory.Exists(scratchPath))
        {
            foreach (FileSystemInfo item in new DirectoryInfo(scratchPath).EnumerateFileSystemInfos())
                files.Add(ToFileInformation(item));
        }

        // Each listing scans every virtual directory and every entry and checks each candidate
        // against the names found so far, so its cost grows with the size of the package.
        foreach (string directory in _directories.Where(d => d != StringTable.GetString632() && GetParent(d).Equals(fileName, StringComparison.OrdinalIgnoreCase)))
        {
            string name = GetName(directory);
            if (!files.Any(f => f.FileName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                files.Add(new FileInformation
                {
                    FileName = name,
                    Attributes = FileAttributes.ReadOnly | FileAttributes.Directory,
                    CreationTime = _mountedAt,
                    LastAccessTime = _mountedAt,
                    LastWriteTime = _mountedAt
                });
            }
        }

        foreach (KeyValuePair<string, FileRecord> entry in _entries.Where(e => GetParent(e.Key).Equals(fileName, StringComparison.OrdinalIgnoreCase)))
        {
            string name = GetName(entry.Key);
            if (!files.Any(f => f.FileName.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                files.Add(new FileInformation
                {
                    FileName = name,
                    Attributes = FileAttributes.ReadOnly,
                    Length = entry.Value.SizeBytes,
                    CreationTime = _mountedAt,
                    LastAccessTime = _mountedAt,
                    LastWriteTime = _mountedAt
                });
            }
        }

        return DokanResult.Success;
    }

    /// <summary>
    /// Directories report a length of 0.
    /// </summary>
    private static FileInformation ToFileInformation(FileSystemInfo item)
    {
        return new FileInformation
        {
            FileName = item.Name,
            Attributes = item.Attributes,
            Length = item is FileInfo file ? file.Length : 0L,
            CreationTime = item.CreationTime,
            LastAccessTime = item.LastAccessTime,
            LastWriteTime = item.LastWriteTime
        };
    }

    /// <summary>
    /// Gets the full listing first, then filters it with the simple expression matcher, ignoring
    /// case.
    /// </summary>
    public NtStatus FindFilesWithPattern(string fileName, string searchPattern, out IList<FileInformation> files, IDokanFileInfo info)
    {
        NtStatus status = FindFiles(fileName, out IList<FileInformation> all, info);
        if (status != DokanResult.Success)
        {
            files = new List<FileInformation>();
            return status;
        }

        files = all.Where(f => FileSystemName.MatchesSimpleExpression(searchPattern, f.FileName, true)).ToList();
        return DokanResult.Success;
    }

    public NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, IDokanFileInfo info)
    {
        bytesWritten = 0;
        // Packaged entries can never be written; any other path needs a trusted caller.
        if (!IsTrustedProcess(info) || _entries.ContainsKey(fileName))
            return DokanResult.AccessDenied;

        try
        {
            FileStream stream = info.Context as FileStream;
            bool ownsStream = stream == null;
            if (stream == null)
            {
                string scratchPath = ResolveScratchPath(fileName);
                if (scratchPath == null)
                    return DokanResult.AccessDenied;
                Directory.CreateDirectory(Path.GetDirectoryName(scratchPath));
                // Without a handle stream, the file is opened with OpenOrCreate for this one write
                // and then closed.
                stream = new FileStream(scratchPath, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            }

            try
            {
                lock (stream)
                {
                    // A negative offset appends: with a file of 100 bytes, an offset of -1 writes
                    // at 100.
                    stream.Position = offset >= 0 ? offset : stream.Length;
                    stream.Write(buffer, 0, buffer.Length);
                    // Write either writes the whole buffer or throws, so the full length is
                    // reported.
                    bytesWritten = buffer.Length;
                }
                return DokanResult.Success;
            }
            finally
            {
                if (ownsStream)
                    stream.Dispose();
            }
        }
        catch (IOException)
        {
            return DokanResult.Error;
        }
    }

    /// <summary>
    /// Reports success without flushing the handle's stream.
    /// </summary>
    public NtStatus FlushFileBuffers(string fileName, IDokanFileInfo info)
    {
        return DokanResult.Success;
    }

    public NtStatus DeleteFile(string fileName, IDokanFileInfo info)
    {
        // Packaged entries are refused; other paths are deleted at once from scratch.
        if (!IsTrustedProcess(info) || _entries.ContainsKey(fileName))
            return DokanResult.AccessDenied;

        string scratchPath = ResolveScratchPath(fileName);
        if (scratchPath == null || !File.Exists(scratchPath))
            return DokanResult.FileNotFound;

        try
        {
            File.Delete(scratchPath);
            return DokanResult.Success;
        }
        catch (IOException)
        {
            return DokanResult.Error;
        }
    }

    public NtStatus DeleteDirectory(string fileName, IDokanFileInfo info)
    {
        // Virtual directories are refused even when a scratch folder has the same path. The delete
        // is not recursive, and any IOException is reported as a folder that is not empty.
        if (!IsTrustedProcess(info) || _directories.Contains(fileName))
            return DokanResult.AccessDenied;

        string scratchPath = ResolveScratchPath(fileName);
        if (scratchPath == null || !Directory.Exists(scratchPath))
            return DokanResult.PathNotFound;

        try
        {
            Directory.Delete(scratchPath, false);
            return DokanResult.Success;
        }
        catch (IOException)
        {
            return DokanResult.DirectoryNotEmpty;
        }
    }

    public NtStatus MoveFile(string oldName, string newName, bool replace, IDokanFileInfo info)
    {
        // The source must be a scratch path, not a packaged entry or a virtual directory.
        if (!IsTrustedProcess(info) || _entries.ContainsKey(oldName) || _directories.Contains(oldName))
            return DokanResult.AccessDenied;

        string source = ResolveScratchPath(oldName);
        string target = ResolveScratchPath(newName);
        if (source == null || target == null)
            return DokanResult.AccessDenied;

        try
        {
            // The target's parent folders are created first, so a move into a virtual directory
            // that has no scratch folder yet succeeds.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(source))
            {
                File.Move(source, target, replace);
                return DokanResult.Success;
            }
            if (Directory.Exists(source))
            {
                // An existing target folder is never replaced, whatever replace says.
                if (Directory.Exists(target))
                    return DokanResult.FileExists;
                Directory.Move(source, target);
                return DokanResult.Success;
            }
            return DokanResult.FileNotFound;
        }
        catch (IOException)
        {
            return DokanResult.Error;
        }
    }

    public NtStatus SetEndOfFile(string fileName, long length, IDokanFileInfo info)
    {
        if (!IsTrustedProcess(info) || _entries.ContainsKey(fileName))
            return DokanResult.AccessDenied;

        try
        {
            // The handle's own stream is used when there is one, so its position and length stay
            // consistent with it.
            if (info.Context is FileStream openStream)
            {
                openStream.SetLength(length);
                return DokanResult.Success;
            }

            string scratchPath = ResolveScratchPath(fileName);
            if (scratchPath == null)
                return DokanResult.AccessDenied;

            // FileMode.Open means a missing file raises an IOException, which is returned as
            // Error.
            using (var stream = new FileStream(scratchPath, FileMode.Open, System.IO.FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.SetLength(length);
                return DokanResult.Success;
            }
        }
        catch (IOException)
        {
            return DokanResult.Error;
        }
    }

    public NtStatus SetAllocationSize(string fileName, long length, IDokanFileInfo info)
    {
        // Only an allocation below the file's length cuts it; a larger one leaves the length as it is.
        string scratchPath = ResolveScratchPath(fileName);
        // The current length comes from the handle's stream, else from the scratch file, else the
        // requested length itself, so Math.Min leaves it unchanged. For a 500-byte file, an
        // allocation of 200 cuts the file to 200, and one of 4096 keeps it at 500.
        long current = info.Context is FileStream openStream ? openStream.Length : scratchPath != null && File.Exists(scratchPath) ? new FileInfo(scratchPath).Length : length;
        return SetEndOfFile(fileName, Math.Min(length, current), info);
    }

    public NtStatus SetFileAttributes(string fileName, FileAttributes attributes, IDokanFileInfo info)
    {
        // Attributes and times are refused for every path, packaged or scratch.
        return DokanResult.AccessDenied;
    }

    public NtStatus SetFileTime(string fileName, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, IDokanFileInfo info)
    {
        return DokanResult.AccessDenied;
    }

    /// <summary>
    /// Locking and unlocking report success without tracking any range.
    /// </summary>
    public NtStatus LockFile(string fileName, long offset, long length, IDokanFileInfo info)
    {
        return DokanResult.Success;
    }

    public NtStatus UnlockFile(string fileName, long offset, long length, IDokanFileInfo info)
    {
        return DokanResult.Success;
    }

    public NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, IDokanFileInfo info)
    {
        // Sizes are read from the drive that holds the game root.
        var drive = new DriveInfo(Path.GetPathRoot(_gameRootPrefix));
        freeBytesAvailable = drive.AvailableFreeSpace;
        totalNumberOfBytes = drive.TotalSize;
        totalNumberOfFreeBytes = drive.TotalFreeSpace;
        return DokanResult.Success;
    }

    public NtStatus GetVolumeInformation(out string volumeLabel, out FileSystemFeatures features, out string fileSystemName, out uint maximumComponentLength, IDokanFileInfo info)
    {
        volumeLabel = StringTable.GetString682();
        // Names keep their case but compare case-insensitively, matching the OrdinalIgnoreCase
        // lookups.
        features = FileSystemFeatures.CasePreservedNames | FileSystemFeatures.UnicodeOnDisk;
        fileSystemName = StringTable.GetString642();
        maximumComponentLength = 255;
        return DokanResult.Success;
    }

    public NtStatus GetFileSecurity(string fileName, out FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info)
    {
        security = null;
        // Security descriptors are not provided for any path.
        return DokanResult.NotImplemented;
    }

    public NtStatus SetFileSecurity(string fileName, FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info)
    {
        return DokanResult.AccessDenied;
    }

    public NtStatus Mounted(string mountPoint, IDokanFileInfo info)
    {
        return DokanResult.Success;
    }

    public NtStatus Unmounted(IDokanFileInfo info)
    {
        return DokanResult.Success;
    }

    public NtStatus FindStreams(string fileName, out IList<FileInformation> streams, IDokanFileInfo info)
    {
        // Alternate streams are not listed.
        streams = new List<FileInformation>();
        return DokanResult.NotImplemented;
    }
}
