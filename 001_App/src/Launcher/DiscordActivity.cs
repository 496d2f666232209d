using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace App.Launcher;

/// <summary>
/// Shows the play time as the player's activity in the local Discord client. The game's state feeds
/// a NotificationThrottle, and each activity it builds goes over the client's IPC pipe: a handshake
/// with the application id, then SET_ACTIVITY commands. A frame is its op code and length
/// (little-endian 32-bit) followed by that many bytes of UTF-8 JSON; the client answers each frame.
/// Closing the pipe ends the activity.
/// </summary>
internal sealed class DiscordActivity : IDisposable
{
    internal const string PipeName = "discord-ipc-0";

    private readonly NotificationThrottle _throttle = new() { IsEnabled = true };
    private NamedPipeClientStream? _pipe;

    public DiscordActivity() => _throttle.Reset();

    /// <summary>
    /// Observes the game's state and sends the activity that the throttle builds for it. False when
    /// there was nothing to send or no Discord client took it.
    /// </summary>
    public bool Update(bool? playing, DateTimeOffset now)
    {
        _throttle.Observe(playing, now);
        string? activity = _throttle.BuildPayload(now);
        if (activity == null)
            return false;
        try
        {
            if (_pipe == null)
            {
                _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
                _pipe.Connect(1000);
                Exchange(0, JsonSerializer.Serialize(new { v = 1, client_id = Config.AppId }));
            }
            Exchange(1, "{\"cmd\":\"SET_ACTIVITY\",\"args\":{\"pid\":" + Environment.ProcessId + ",\"activity\":" + activity + "},\"nonce\":\"" + Guid.NewGuid().ToString("N") + "\"}");
            return true;
        }
        catch (Exception ex) when (ex is IOException or TimeoutException)
        {
            Dispose();
            return false;
        }
    }

    private void Exchange(int opcode, string json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json);
        byte[] frame = new byte[8 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, opcode);
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), body.Length);
        body.CopyTo(frame, 8);
        _pipe!.Write(frame);
        _pipe.Flush();

        byte[] header = new byte[8];
        _pipe.ReadExactly(header);
        _pipe.ReadExactly(new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))]);
    }

    public void Dispose()
    {
        _pipe?.Dispose();
        _pipe = null;
    }
}
