using System;
using System.Security.Cryptography;
using App.Archives;
using App.Launcher;

namespace SecureBuffers;

/// <summary>
/// A reference to a key session held by the native component. The key never enters managed
/// memory: Decrypt hands each block to the session, and the buffer that the native open filled in
/// is the header MAC that archives encrypted under this key carry. Chain hands out another
/// reference to the same session, and the session is closed once every reference is disposed, or
/// at once by Release. An activity keeps the session open while a read runs; its Run fails when
/// the session was released meanwhile, so that nothing read under a revoked key is returned.
/// </summary>
internal sealed class SecureBufferHandle : ISession
{
    private sealed class SharedSession
    {
        internal ulong Session;
        internal byte[] Buffer = Array.Empty<byte>();
        internal int References = 1;
        internal int Activities;
        internal bool Released;
    }

    private sealed class Activity(SecureBufferHandle owner) : IActivity
    {
        private bool _disposed;

        public void Run()
        {
            lock (owner._shared)
            {
                if (owner._shared.Released)
                    throw new UnauthorizedAccessException("The key session was released.");
            }
        }

        public void Dispose()
        {
            lock (owner._shared)
            {
                if (_disposed)
                    return;
                _disposed = true;
                owner._shared.Activities--;
                owner.CloseIfIdle();
            }
        }
    }

    private readonly SharedSession _shared;
    private bool _disposed;

    internal SecureBufferHandle(ulong session, byte[] buffer)
        : this(new SharedSession { Session = session, Buffer = buffer })
    {
    }

    private SecureBufferHandle(SharedSession shared)
    {
        _shared = shared;
    }

    public SecureBufferHandle Chain()
    {
        lock (_shared)
        {
            ObjectDisposedException.ThrowIf(_disposed || _shared.Released, this);
            _shared.References++;
            return new SecureBufferHandle(_shared);
        }
    }

    ISession ISession.Chain() => Chain();

    public IActivity OpenActivity()
    {
        lock (_shared)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_shared.Released)
                throw new UnauthorizedAccessException("The key session was released.");
            _shared.Activities++;
            return new Activity(this);
        }
    }

    public void Decrypt(byte[] header, uint block, byte[] input, int length, byte[] checksum, byte[] output)
    {
        ulong session;
        lock (_shared)
        {
            ObjectDisposedException.ThrowIf(_disposed || _shared.Session == 0, this);
            session = _shared.Session;
        }
        NativeLoader.FinalizeSession(session, header, block, input, length, checksum, output);
    }

    public ReadOnlyMemory<byte> GetHeaderMac() => _shared.Buffer;

    /// <summary>
    /// Revokes the session for every reference: no new activity starts, and the native session is
    /// closed as soon as the running ones end.
    /// </summary>
    public void Release()
    {
        lock (_shared)
        {
            _shared.Released = true;
            CloseIfIdle();
        }
    }

    public void Dispose()
    {
        lock (_shared)
        {
            if (_disposed)
                return;
            _disposed = true;
            if (--_shared.References == 0)
                _shared.Released = true;
            CloseIfIdle();
        }
    }

    private void CloseIfIdle()
    {
        if (!_shared.Released || _shared.Activities != 0 || _shared.Session == 0)
            return;
        ulong session = _shared.Session;
        _shared.Session = 0;
        CryptographicOperations.ZeroMemory(_shared.Buffer);
        NativeLoader.CloseSession(session);
    }
}
