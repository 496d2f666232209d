/*
 * Wraps one reader call between two revocation checks and throws UnauthorizedAccessException if
 * access is revoked before or after the read. Any failure inside the read zeroes the whole buffer
 * before rethrowing, so no partial data is left in it.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Security.Cryptography;
using App.Strings;
using Microsoft.Win32.SafeHandles;

namespace App.Launcher;

internal static class SecureRead
{
    internal static int ReadGuarded(IStreamReader reader, long offset, byte[] buffer, Func<bool> accessRevoked)
    {
        if (accessRevoked())
            throw new UnauthorizedAccessException(StringTable.Text016());
        try
        {
            int read = reader.Read(offset, buffer);
            if (accessRevoked())
                throw new UnauthorizedAccessException(StringTable.Text016());
            return read;
        }
        catch
        {
            CryptographicOperations.ZeroMemory(buffer);
            throw;
        }
    }
}
