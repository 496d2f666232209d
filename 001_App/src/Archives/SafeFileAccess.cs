using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace App.Archives;

/// <summary>
/// Holds a directory in place while the launcher works in it. Acquire opens the directory itself,
/// as NativeLoader pins its cache folders, with sharing that lets others read and write inside it
/// but not delete, rename or replace it until Dispose. OpenRead opens a file that others may read
/// but not write, delete or rename while the stream is open. Holders do not exclude each other.
/// </summary>
internal sealed class SafeFileAccess : IDisposable
{
    private readonly SafeFileHandle _handle;

    private SafeFileAccess(SafeFileHandle handle)
    {
        _handle = handle;
    }

    internal static SafeFileAccess Acquire(string directory)
    {
        // Share read and write but not delete; open existing; backup semantics to open a
        // directory, and the link itself rather than its target.
        SafeFileHandle handle = NativeLoader.CreateFile(Path.GetFullPath(directory), 0, 3, 0, 3, 0x02200000, 0);
        if (handle.IsInvalid)
        {
            int error = Marshal.GetLastPInvokeError();
            handle.Dispose();
            throw new IOException(new Win32Exception(error).Message + ": " + directory);
        }
        return new SafeFileAccess(handle);
    }

    internal static FileStream OpenRead(string path) => new(path, FileMode.Open, FileAccess.Read, FileShare.Read);

    public void Dispose() => _handle.Dispose();
}
