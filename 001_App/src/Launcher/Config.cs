/*
 * Declares disposable contracts for a session, a process monitor, a stream reader with random
 * access and a runnable activity, plus constant configuration strings. A session can produce a
 * chained session and an activity, and each of these is itself IDisposable.
 */
using System;
using System.Diagnostics;

namespace App.Launcher
{
    internal interface ISession : IDisposable {
        ISession Chain();
        IActivity OpenActivity();
        /// <summary>
        /// Results go into a caller-supplied output array rather than a return value.
        /// </summary>
        void Decrypt(byte[] header, uint block, byte[] input, int length, byte[] checksum, byte[] output);
        ReadOnlyMemory<byte> GetHeaderMac();
    }

    internal interface IProcessMonitor : IDisposable {
        bool IsRevoked { get; }
        void Attach(Process process);
        bool Contains(int processId);
        void Revoke();
    }

    internal interface IStreamReader : IDisposable {
        long Length { get; }
        int Read(long offset, Span<byte> buffer);
    }

    internal interface IActivity : IDisposable {
        void Run();
    }

    internal static class Config {
        public const string AppId = "YOUR_DISCORD_APP_ID";
        public const string LogoKey = "scum_pve_logo";
        public const string InviteUrl = "https://discord.gg/EXAMPLE";
        public const string EmptyValue = "";
    }
}
