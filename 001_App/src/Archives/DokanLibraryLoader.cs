/*
 * Loads the native Dokan library from the system directory once per process and routes DokanNet's
 * native imports to that handle. A module initializer installs the import resolver before any
 * DokanNet call. Both the resolver and TryLoad go through LoadDokanLibrary under one lock. After a
 * successful load, the loaded handle, the opened DLL stream and the system directory access object
 * stay in static fields and are never released.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using DokanNet;
using App.Strings;

namespace App.Archives;

internal static class DokanLibraryLoader
{
    private static readonly object SyncRoot = new();
    private static bool resolverRegistered;
    private static IntPtr libraryHandle;
    private static FileStream? libraryLock;
    private static SafeFileAccess? directoryLock;

    /// <summary>
    /// Runs when the module loads, and the flag turns the extra call from TryLoad into a no-op.
    /// </summary>
    [ModuleInitializer]
    internal static void RegisterResolver()
    {
        lock (SyncRoot)
        {
            if (!resolverRegistered)
            {
                NativeLibrary.SetDllImportResolver(typeof(Dokan).Assembly, ResolveDokan);
                resolverRegistered = true;
            }
        }
    }

    /// <summary>
    /// Maps the four listed load failures to false. Any other exception still propagates.
    /// </summary>
    internal static bool TryLoad()
    {
        RegisterResolver();

        lock (SyncRoot)
        {
            try
            {
                return LoadDokanLibrary() != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    internal static string GetDllPath() => Path.Combine(Environment.SystemDirectory, StringTable.Text223());

    /// <summary>
    /// For any name other than the Dokan library, this throws instead of returning IntPtr.Zero, so
    /// the runtime does not fall back to its default search.
    /// </summary>
    private static IntPtr ResolveDokan(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        if (!libraryName.Equals(StringTable.Text223(), StringComparison.OrdinalIgnoreCase))
        {
            throw new DllNotFoundException(StringTable.GetString816());
        }

        lock (SyncRoot)
        {
            return LoadDokanLibrary();
        }
    }

    /// <summary>
    /// Callers must hold SyncRoot. A cached non-zero handle short-circuits the load.
    /// </summary>
    private static IntPtr LoadDokanLibrary()
    {
        if (libraryHandle != IntPtr.Zero)
        {
            return libraryHandle;
        }

        var dllPath = GetDllPath();
        var systemDirectoryLock = SafeFileAccess.Acquire(Environment.SystemDirectory);
        FileStream? fileLock = null;

        try
        {
            // A reparse-point DLL is rejected with an IOException, which TryLoad reports as false.
            if ((File.GetAttributes(dllPath) & FileAttributes.ReparsePoint) != 0)
            {
                throw new IOException(StringTable.GetString817());
            }

            fileLock = SafeFileAccess.OpenRead(dllPath);
            libraryHandle = NativeLibrary.Load(dllPath, typeof(DokanLibraryLoader).Assembly, DllImportSearchPath.System32);

            libraryLock = fileLock;
            directoryLock = systemDirectoryLock;

            return libraryHandle;
        }
        catch
        {
            fileLock?.Dispose();
            systemDirectoryLock.Dispose();

            throw;
        }
    }
}
