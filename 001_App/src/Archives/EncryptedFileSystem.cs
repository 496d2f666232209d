/*
 * Exposes the files listed in an update manifest as a read-only Dokan volume whose contents are
 * decrypted on demand, and lets only processes reported by the IProcessMonitor open and read them.
 * CreateFile checks the caller, mode and access, then stores either a marker object for the root
 * or a freshly opened stream reader in the handle context. ReadFile reads through that reader, and
 * Cleanup or CloseFile dispose it. Reads check the monitor's revocation flag first and also pass
 * it as a callback to SecureRead.ReadGuarded. Denials are logged once per reason and process, and
 * every mutating operation returns AccessDenied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Security.AccessControl;
using System.Linq;
using App.Launcher;
using App.Strings;
using DokanNet;
using SecureBuffers;
using FileAccess = DokanNet.FileAccess;

namespace App.Archives;

/// <summary>
/// Read-only Dokan file system over the encrypted mod files.
/// </summary>
internal sealed class EncryptedFileSystem : IDokanOperations, IDisposable
{
    /// <summary>
    /// Keyed by the root name plus the manifest file name, compared case-insensitively, so lookups
    /// take the full path Dokan passes in.
    /// </summary>
    private readonly Dictionary<string, (ModFileEntry Entry, string TargetPath)> _entries;
    /// <summary>
    /// Used only to pick the drive whose free space GetDiskFreeSpace reports.
    /// </summary>
    private readonly string _backingPath;
    private readonly IProcessMonitor _monitor;
    private readonly SecureBufferHandle _contentKey;
    /// <summary>
    /// Marker stored in a handle context by CreateFile when the root is opened, so later root calls
    /// on that handle pass CanAccessRoot.
    /// </summary>
    private readonly object _rootContext = new();
    /// <summary>
    /// Reason-plus-process keys already logged, guarded by _logLock because file system callbacks
    /// can run concurrently.
    /// </summary>
    private readonly HashSet<string> _loggedDenials = new();
    /// <summary>
    /// Single timestamp reported as creation, access and write time for every entry.
    /// </summary>
    private readonly DateTime _mountTime = DateTime.UtcNow;
    private readonly object _logLock = new();
    public EncryptedFileSystem(UpdateManifest manifest, string archiveRoot, string backingPath, IProcessMonitor monitor, SecureBufferHandle contentKey)
    {
        _backingPath = Path.GetFullPath(backingPath);
        _monitor = monitor;
        // ToDictionary throws if two manifest names differ only by case, because the comparer
        // treats them as one key.
        _entries = manifest.Mods.ToDictionary(entry => StringTable.GetString632() + entry.FileName, entry => (entry, EncryptedFile.ResolvePath(archiveRoot, entry.FileName)), StringComparer.OrdinalIgnoreCase);
        // A null key is kept as null, which makes OpenReader fall back to EncryptedFile.OpenEntry.
        _contentKey = contentKey?.Chain();
    }
    /// <summary>
    /// Chooses the reader from whether a content key was supplied; the size passed to ArchiveFile
    /// comes from the manifest.
    /// </summary>
    private IStreamReader OpenReader((ModFileEntry Entry, string TargetPath) item)
    {
        if (_contentKey != null)
        {
            return ArchiveFile.OpenStreamReader(item.TargetPath, _contentKey, item.Entry.SizeBytes);
        }
        return EncryptedFile.OpenEntry(item.TargetPath, item.Entry);
    }
    public void Dispose()
    {
        _contentKey?.Dispose();
    }
    /// <summary>
    /// Releases the key without disposing this object; Dispose is still needed afterwards.
    /// </summary>
    internal void CloseKeys()
    {
        _contentKey?.Release();
    }
    private bool IsMonitoredProcess(IDokanFileInfo info) => _monitor.Contains(info.ProcessId);
    /// <summary>
    /// Process ids 0 and 4 are treated as system processes, which may see the root and file
    /// metadata but never open file contents.
    /// </summary>
    private bool IsSystemProcess(IDokanFileInfo info) => info.ProcessId is 0 or 4;
    /// <summary>
    /// Root access is granted to a handle that CreateFile already opened as the root, or to a
    /// monitored or system process.
    /// </summary>
    private bool CanAccessRoot(IDokanFileInfo info) => ReferenceEquals(info.Context, _rootContext) || IsMonitoredProcess(info) || IsSystemProcess(info);

    /// <summary>
    /// HashSet.Add returns false for a repeat key, so each reason is logged only once per process
    /// id; the lock covers just the set, not the log write.
    /// </summary>
    private void LogDenied(string reason, IDokanFileInfo info)
    {
        string key = reason + StringTable.GetString630() + info.ProcessId.ToString();
        lock (_logLock)
        {
            if (!_loggedDenials.Add(key))
            {
                return;
            }
        }
        LauncherFiles.AppendLog(StringTable.GetString631());
    }

    public NtStatus CreateFile(string fileName, FileAccess access, FileShare share, FileMode mode, FileOptions options, FileAttributes attributes, IDokanFileInfo info)
    {
        // The root path: only a monitored or system process may open it, and its handle gets the
        // marker context.
        if (fileName == StringTable.GetString632())
        {
            if (!IsMonitoredProcess(info) && !IsSystemProcess(info))
            {
                LogDenied(StringTable.GetString633(), info);
                return DokanResult.AccessDenied;
            }
            info.IsDirectory = true;
            info.Context = _rootContext;
            return DokanResult.Success;
        }
        if (!_entries.TryGetValue(fileName, out var entry))
        {
            // A backslash after the first character means a nested path, which this flat volume
            // never has: "\a\b" gives PathNotFound, "\a" gives FileNotFound.
            return fileName.IndexOf('\\', 1) >= 0 ? DokanResult.PathNotFound : DokanResult.FileNotFound;
        }
        // Files open only for monitored processes, only with FileMode.Open, and only when no
        // write, append, delete or generic-write bit is requested.
        if (!IsMonitoredProcess(info) || mode != FileMode.Open || (access & (FileAccess.WriteData | FileAccess.AppendData | FileAccess.Delete | FileAccess.GenericWrite)) != 0)
        {
            LogDenied(StringTable.GetString634(), info);
            return DokanResult.AccessDenied;
        }
        try
        {
            // The reader lives in the handle context until Cleanup or CloseFile disposes it; any
            // failure while opening maps to InternalError.
            info.Context = OpenReader(entry);
            return DokanResult.Success;
        }
        catch
        {
            return NtStatus.InternalError;
        }
    }

    /// <summary>
    /// Cleanup and CloseFile both release the context; the second call finds it null and does
    /// nothing.
    /// </summary>
    public void Cleanup(string fileName, IDokanFileInfo info) => ReleaseContext(info);
    public void CloseFile(string fileName, IDokanFileInfo info) => ReleaseContext(info);
    /// <summary>
    /// The root marker is not IDisposable, so for root handles this only clears the context.
    /// </summary>
    private static void ReleaseContext(IDokanFileInfo info)
    {
        (info.Context as IDisposable)?.Dispose();
        info.Context = null;
    }

    public NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, IDokanFileInfo info)
    {
        // Set first so the out parameter is assigned on every return path.
        bytesRead = 0;
        if (offset < 0)
        {
            return DokanResult.InvalidParameter;
        }
        // Revocation is checked before the entry lookup, so a revoked session is refused even for
        // unknown names.
        if (_monitor.IsRevoked)
        {
            LogDenied(StringTable.GetString635(), info);
            return DokanResult.AccessDenied;
        }
        try
        {
            if (!_entries.TryGetValue(fileName, out var entry))
            {
                return DokanResult.FileNotFound;
            }
            var reader = info.Context as IStreamReader;
            // With no reader in the context, a temporary one is opened for this read alone and
            // disposed in the finally block, but only for a monitored process.
            bool ownsReader = reader == null;
            if (ownsReader && !IsMonitoredProcess(info))
            {
                LogDenied(StringTable.GetString636(), info);
                return DokanResult.AccessDenied;
            }
            reader ??= OpenReader(entry);
            try
            {
                // IsAccessRevoked is passed as a callback so ReadGuarded can consult the monitor
                // while it reads.
                bytesRead = SecureRead.ReadGuarded(reader, offset, buffer, IsAccessRevoked);
                return DokanResult.Success;
            }
            finally
            {
                if (ownsReader)
                {
                    reader.Dispose();
                }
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
        catch (InvalidDataException)
        {
            return NtStatus.InternalError;
        }
        catch (IOException)
        {
            return DokanResult.Error;
        }
    }
    /// <summary>
    /// Every out field is filled before any check, so denied and not-found calls also return a
    /// populated structure.
    /// </summary>
    public NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, IDokanFileInfo info)
    {
        fileInfo = new FileInformation
        {
            FileName = fileName,
            CreationTime = _mountTime,
            LastAccessTime = _mountTime,
            LastWriteTime = _mountTime
        };
        if (fileName == StringTable.GetString632())
        {
            if (!CanAccessRoot(info))
            {
                LogDenied(StringTable.GetString637(), info);
                return DokanResult.AccessDenied;
            }
            fileInfo.Attributes = FileAttributes.Directory;
            return DokanResult.Success;
        }
        if (_entries.TryGetValue(fileName, out var entry))
        {
            // A handle that holds a reader has already passed CreateFile, so its metadata queries
            // are allowed whatever the current process.
            if (info.Context is not IStreamReader && !IsMonitoredProcess(info) && !IsSystemProcess(info))
            {
                LogDenied(StringTable.GetString638(), info);
                return DokanResult.AccessDenied;
            }
            fileInfo.Attributes = FileAttributes.ReadOnly;
            // Length comes from the manifest size, not from the encrypted file on disk.
            fileInfo.Length = entry.Entry.SizeBytes;
            return DokanResult.Success;
        }
        return fileName.IndexOf('\\', 1) >= 0 ? DokanResult.PathNotFound : DokanResult.FileNotFound;
    }
    /// <summary>
    /// Only the root can be listed; it returns every manifest entry under its bare file name.
    /// </summary>
    public NtStatus FindFiles(string fileName, out IList<FileInformation> files, IDokanFileInfo info)
    {
        files = [];
        if (fileName != StringTable.GetString632())
        {
            return DokanResult.PathNotFound;
        }
        if (!CanAccessRoot(info))
        {
            LogDenied(StringTable.GetString639(), info);
            return DokanResult.AccessDenied;
        }
        foreach (var entry in _entries.Values)
        {
            files.Add(ToFileInformation(entry.Entry));
        }
        return DokanResult.Success;
    }
    private FileInformation ToFileInformation(ModFileEntry entry) => new()
    {
        FileName = entry.FileName,
        Attributes = FileAttributes.ReadOnly,
        Length = entry.SizeBytes,
        CreationTime = _mountTime,
        LastAccessTime = _mountTime,
        LastWriteTime = _mountTime
    };

    public NtStatus FindFilesWithPattern(string fileName, string searchPattern, out IList<FileInformation> files, IDokanFileInfo info)
    {
        files = [];
        if (fileName != StringTable.GetString632())
        {
            return DokanResult.PathNotFound;
        }
        if (!CanAccessRoot(info))
        {
            LogDenied(StringTable.GetString640(), info);
            return DokanResult.AccessDenied;
        }
        foreach (var entry in _entries.Values)
        {
            // Matching uses the bare file name without the root prefix, ignoring case, so "*.pak"
            // matches "A.PAK".
            if (FileSystemName.MatchesSimpleExpression(searchPattern, entry.Entry.FileName, ignoreCase: true))
            {
                files.Add(ToFileInformation(entry.Entry));
            }
        }
        return DokanResult.Success;
    }
    public NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, IDokanFileInfo info)
    {
        bytesWritten = 0;
        return DokanResult.AccessDenied;
    }
    /// <summary>
    /// Flush, lock and unlock succeed without doing anything because nothing is ever written.
    /// </summary>
    public NtStatus FlushFileBuffers(string fileName, IDokanFileInfo info) => DokanResult.Success;
    public NtStatus DeleteFile(string fileName, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus DeleteDirectory(string fileName, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus MoveFile(string oldName, string newName, bool replace, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus SetEndOfFile(string fileName, long length, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus SetAllocationSize(string fileName, long length, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus SetFileAttributes(string fileName, FileAttributes attributes, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus SetFileTime(string fileName, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus LockFile(string fileName, long offset, long length, IDokanFileInfo info) => DokanResult.Success;
    public NtStatus UnlockFile(string fileName, long offset, long length, IDokanFileInfo info) => DokanResult.Success;
    public NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, IDokanFileInfo info)
    {
        // Reports the space of the drive holding the backing path, not the size of the mounted
        // content.
        var drive = new DriveInfo(Path.GetPathRoot(_backingPath)!);
        freeBytesAvailable = drive.AvailableFreeSpace;
        totalNumberOfBytes = drive.TotalSize;
        totalNumberOfFreeBytes = drive.TotalFreeSpace;
        return DokanResult.Success;
    }
    public NtStatus GetVolumeInformation(out string volumeLabel, out FileSystemFeatures features, out string fileSystemName, out uint maximumComponentLength, IDokanFileInfo info)
    {
        volumeLabel = StringTable.GetString641();
        // ReadOnlyVolume tells callers not to attempt writes; names are case-preserving, matching
        // the case-insensitive lookup.
        features = FileSystemFeatures.CasePreservedNames | FileSystemFeatures.UnicodeOnDisk | FileSystemFeatures.ReadOnlyVolume;
        fileSystemName = StringTable.GetString642();
        maximumComponentLength = 255;
        return DokanResult.Success;
    }
    public NtStatus GetFileSecurity(string fileName, out FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info)
    {
        // No descriptor is returned; NotImplemented leaves security handling to Dokan.
        security = null;
        return DokanResult.NotImplemented;
    }
    public NtStatus SetFileSecurity(string fileName, FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info) => DokanResult.AccessDenied;
    public NtStatus Mounted(string mountPoint, IDokanFileInfo info) => DokanResult.Success;
    public NtStatus Unmounted(IDokanFileInfo info) => DokanResult.Success;
    public NtStatus FindStreams(string fileName, out IList<FileInformation> streams, IDokanFileInfo info)
    {
        // Alternate data streams are not exposed, so the list stays empty.
        streams = [];
        return DokanResult.NotImplemented;
    }
    /// <summary>
    /// Read on each call, so a revocation during a read is seen by ReadGuarded.
    /// </summary>
    private bool IsAccessRevoked() => _monitor.IsRevoked;
}
