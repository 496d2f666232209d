/*
 * Extracts a native library embedded as a manifest resource, caches it under a per-user folder
 * named by its SHA-256 hash, and loads it once on first use. Before loading, the file's hash is
 * checked against the embedded bytes, and each directory on the path is held open and checked for
 * reparse points. The wrappers AeadDecrypt, OpenSession, CloseSession, FinalizeSession and
 * ComputeDigest call the resolved exports and turn any nonzero native status into an exception.
 * Where a method allocates its own output buffer, that buffer is zeroed before the exception
 * propagates.
 */
using System.Runtime.InteropServices;
using App.Strings;
using SecureBuffers;

namespace App.Archives;

internal static class NativeLoader
{
    /// <summary>
    /// Owns everything acquired during loading: the open library file, the module handle, the
    /// directory handles and the resolved export delegates. Dispose releases all of them, so the
    /// load stays pinned until disposal.
    /// </summary>
    private sealed class LibraryHandle : IDisposable
    {
        internal FileStream? libraryFile;
        internal IntPtr moduleHandle;
        internal NativeLoader.DigestDelegate? digestFunction;
        internal NativeLoader.AeadDecryptDelegate? aeadFunction;
        internal NativeLoader.CreateHandleDelegate? openFunction;
        internal NativeLoader.FinalizeDelegate? finalizeFunction;
        internal NativeLoader.CloseHandleDelegate? closeFunction;

        public void Dispose()
        {
            // The module is freed and its handle reset to zero, so a second Dispose call does not
            // free it again.
            if (moduleHandle != IntPtr.Zero) { NativeLibrary.Free(moduleHandle); moduleHandle = IntPtr.Zero; }
            libraryFile?.Dispose();
            foreach (Microsoft.Win32.SafeHandles.SafeFileHandle handle in Handles) { handle.Dispose(); }
            Handles.Clear();
        }
        /// <summary>
        /// One handle is kept for each directory from the cache path's root down to the hash
        /// folder. They stay open while the library is in use so the directories cannot be removed
        /// or renamed underneath it.
        /// </summary>
        internal readonly List<Microsoft.Win32.SafeHandles.SafeFileHandle> Handles = new();
    }

    /// <summary>
    /// ExecutionAndPublication runs CreateLibrary at most once across threads. If it throws, Lazy
    /// caches that exception and rethrows it on every later access to Value.
    /// </summary>
    private static readonly Lazy<LibraryHandle> library = new(CreateLibrary, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// Cdecl with a UTF-16 label; each byte array is passed with its length as a separate uint, and
    /// the native side returns a session id through session.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private delegate int CreateHandleDelegate([MarshalAs(UnmanagedType.LPWStr)] string label, byte[] part1, uint part1Length, byte[] part2, uint part2Length, byte[] part3, uint part3Length, byte[] part4, uint part4Length, byte[] part5, uint part5Length, byte[] part6, uint part6Length, byte[] part7, uint part7Length, byte[] buffer, uint bufferLength, out ulong session);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int CloseHandleDelegate(ulong session);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int AeadDecryptDelegate(uint mode, byte[] key, uint keyLength, byte[] input, uint inputLength, byte[] context, uint contextLength, [Out] byte[] output, uint outputLength);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int FinalizeDelegate(ulong session, byte[] key, uint keyLength, uint flags, byte[] input, uint inputLength, byte[] context, uint contextLength, [Out] byte[] output, uint outputLength);

    /// <summary>
    /// SetLastError is set so the Win32 error stays available after a failed CreateFileW.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError=true, CharSet=CharSet.Unicode)]
    internal static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, nint securityAttributes, uint creationDisposition, uint flagsAndAttributes, nint templateFile);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ProbeDelegate();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
    internal delegate int DigestDelegate([MarshalAs(UnmanagedType.LPWStr)] string label, byte[] part1, uint part1Length, byte[] part2, uint part2Length, byte[] part3, uint part3Length, byte[] part4, uint part4Length, byte[] part5, uint part5Length, byte[] part6, uint part6Length, byte[] part7, uint part7Length, [Out] byte[] output, uint outputLength);

    /// <summary>
    /// Calls a parameterless probe export; any nonzero return is treated as a failed self-check.
    /// </summary>
    internal static void ValidateNativeLibrary()
    {
        if (Marshal.GetDelegateForFunctionPointer<ProbeDelegate>(
                NativeLibrary.GetExport(library.Value.moduleHandle, StringTable.GetString571()))() != 0)
        {
            throw new System.Security.Cryptography.CryptographicException(StringTable.GetString572());
        }
    }

    private static LibraryHandle CreateLibrary()
    {
        // The cache root sits under the user's LocalApplicationData folder, and LoadFromCache
        // appends the hash folder to it.
        return LoadFromCache(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            StringTable.Text287(),
            StringTable.GetString573()));
    }

    private static LibraryHandle LoadFromCache(string cacheRoot)
    {
        LibraryHandle loaded = new();
        try
        {
            using Stream resource = typeof(NativeLoader).Assembly.GetManifestResourceStream(StringTable.GetString574()) ?? throw new IOException(StringTable.GetString575());
            using MemoryStream stream = new();
            resource.CopyTo(stream);
            // The whole resource is buffered so the same bytes can be hashed and then written
            // without reading the stream twice.
            byte[] bytes = stream.ToArray();
            byte[] hash = System.Security.Cryptography.SHA256.HashData(bytes);
            // The lowercase hex SHA-256 becomes the folder name, so each distinct embedded library
            // gets its own cache directory.
            string hashName = Convert.ToHexString(hash).ToLowerInvariant();
            string full = Path.Combine(Path.GetFullPath(cacheRoot), hashName);
            Stack<string> stack = new();
            // The walk goes from the leaf up to the root, pushing each directory, so popping
            // visits them from the root downward.
            for (DirectoryInfo? directory = new(full); directory != null; directory = directory.Parent) { stack.Push(directory.FullName); }
            while (stack.Count != 0)
            {
                string path = stack.Pop();
                Directory.CreateDirectory(path);
                // Access 0, share mode 3 (read and write, no delete sharing) and OPEN_EXISTING are
                // used. The flags combine FILE_FLAG_BACKUP_SEMANTICS, which is needed to open a
                // directory, with FILE_FLAG_OPEN_REPARSE_POINT, so a link is opened itself rather
                // than followed.
                var handle = CreateFile(path, 0, 3, 0, 3, 0x02200000, 0);
                if (handle.IsInvalid)
                {
                    handle.Dispose();
                    throw new IOException(StringTable.GetString576());
                }
                // The handle is added to the list before the reparse check, so a throw on the next
                // line still disposes it through the catch-all below.
                loaded.Handles.Add(handle);
                if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0) { throw new IOException(StringTable.GetString576()); }
            }
            string libraryPath = Path.Combine(full, StringTable.GetString577());
            if (!File.Exists(libraryPath))
            {
                // CreateNew fails if the file already exists. When another process wins that race,
                // the IOException is swallowed because a file is now present, and the hash check
                // below still validates its contents.
                try { using FileStream output = new(libraryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None); output.Write(bytes); output.Flush(true); }
                catch (IOException) when (File.Exists(libraryPath)) { }
            }
            loaded.libraryFile = SafeFileAccess.OpenRead(libraryPath);
            // Whether freshly written or already cached, the file is accepted only if it is not a
            // reparse point and its SHA-256 matches the embedded bytes. The hashes are compared in
            // fixed time.
            if ((File.GetAttributes(libraryPath) & FileAttributes.ReparsePoint) != 0 ||
                !System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                    System.Security.Cryptography.SHA256.HashData(loaded.libraryFile), hash))
            {
                throw new System.Security.Cryptography.CryptographicException(StringTable.GetString578());
            }
            // NativeLibrary.Load uses the full path to the verified file, and each export is then
            // resolved by name. A missing export throws, and the catch disposes the partial load.
            loaded.moduleHandle = NativeLibrary.Load(libraryPath, typeof(NativeLoader).Assembly, DllImportSearchPath.System32);
            loaded.digestFunction = Marshal.GetDelegateForFunctionPointer<DigestDelegate>(NativeLibrary.GetExport(loaded.moduleHandle, StringTable.GetString579()));
            loaded.aeadFunction = Marshal.GetDelegateForFunctionPointer<AeadDecryptDelegate>(NativeLibrary.GetExport(loaded.moduleHandle, StringTable.GetString580()));
            loaded.openFunction = Marshal.GetDelegateForFunctionPointer<CreateHandleDelegate>(NativeLibrary.GetExport(loaded.moduleHandle, StringTable.GetString581()));
            loaded.finalizeFunction = Marshal.GetDelegateForFunctionPointer<FinalizeDelegate>(NativeLibrary.GetExport(loaded.moduleHandle, StringTable.GetString582()));
            loaded.closeFunction = Marshal.GetDelegateForFunctionPointer<CloseHandleDelegate>(NativeLibrary.GetExport(loaded.moduleHandle, StringTable.GetString583()));
            return loaded;
        }
        catch { loaded.Dispose(); throw; }
    }

    internal static byte[] AeadDecrypt(int mode, byte[] key, byte[] input, byte[] context)
    {
        // The output buffer is the same length as the input, so a 64-byte input yields a 64-byte
        // result.
        byte[] dst = new byte[input.Length];
        try
        {
            // Mode is cast to uint, so a negative value such as -1 reaches native code as
            // 4294967295.
            if (library.Value.aeadFunction!(
                    (uint)mode,
                    key,
                    (uint)key.Length,
                    input,
                    (uint)input.Length,
                    context,
                    (uint)context.Length,
                    dst,
                    (uint)dst.Length) != 0)
            {
                throw new System.Security.Cryptography.CryptographicException(StringTable.GetString584());
            }
            return dst;
        }
        catch
        {
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(dst);
            throw;
        }
    }

    internal static SecureBufferHandle OpenSession(
        string label,
        byte[] part1,
        byte[] part2,
        byte[] part3,
        byte[] part4,
        byte[] part5,
        byte[] part6,
        byte[] part7,
        byte[] buffer)
    {
        // Both a nonzero status and a returned session of 0 count as failure.
        if (library.Value.openFunction!(
                label,
                part1,
                (uint)part1.Length,
                part2,
                (uint)part2.Length,
                part3,
                (uint)part3.Length,
                part4,
                (uint)part4.Length,
                part5,
                (uint)part5.Length,
                part6,
                (uint)part6.Length,
                part7,
                (uint)part7.Length,
                buffer,
                (uint)buffer.Length,
                out ulong session) != 0 || session == 0)
        {
            throw new System.Security.Cryptography.CryptographicException(StringTable.GetString585());
        }
        // If the SecureBufferHandle constructor throws, the native session is closed, so it is not
        // left open with no owner.
        try { return new SecureBufferHandle(session, buffer); }
        catch { library.Value.closeFunction!(session); throw; }
    }

    internal static void CloseSession(ulong session)
    {
        if (library.Value.closeFunction!(session) != 0) { throw new System.Security.Cryptography.CryptographicException(StringTable.GetString586()); }
    }

    internal static void FinalizeSession(ulong session, byte[] key, uint flags, byte[] input, int length, byte[] context, byte[] output)
    {
        // Length is passed as both the input length and the output capacity, so the output array
        // is expected to hold at least length bytes.
        int result = library.Value.finalizeFunction!(session, key, (uint)key.Length, flags, input, (uint)length, context, (uint)context.Length, output, (uint)length);
        if (result != 0)
        {
            // The caller's output is wiped on any failure. Status 10 becomes
            // UnauthorizedAccessException, and every other nonzero status becomes
            // InvalidDataException.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(output);
            if (result == 10) { throw new UnauthorizedAccessException(StringTable.GetString587()); }
            throw new InvalidDataException(StringTable.GetString588());
        }
    }

    internal static byte[] ComputeDigest(
        string label,
        byte[] part1,
        byte[] part2,
        byte[] part3,
        byte[] part4,
        byte[] part5,
        byte[] part6,
        byte[] part7)
    {
        // The digest length is taken from part6, so a 32-byte part6 yields a 32-byte result.
        byte[] dst = new byte[part6.Length];
        try
        {
            if (library.Value.digestFunction!(
                    label,
                    part1,
                    (uint)part1.Length,
                    part2,
                    (uint)part2.Length,
                    part3,
                    (uint)part3.Length,
                    part4,
                    (uint)part4.Length,
                    part5,
                    (uint)part5.Length,
                    part6,
                    (uint)part6.Length,
                    part7,
                    (uint)part7.Length,
                    dst,
                    (uint)dst.Length) != 0)
            {
                throw new System.Security.Cryptography.CryptographicException(StringTable.GetString589());
            }
            return dst;
        }
        catch
        {
            // The partially filled result is zeroed before rethrowing, whether the native call
            // failed or marshalling threw.
            System.Security.Cryptography.CryptographicOperations.ZeroMemory(dst);
            throw;
        }
    }
}
