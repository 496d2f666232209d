/*
 * STAND-IN for the local Discord client, to try the launcher's Discord activity without one (the
 * tests use it on Linux). It listens on the client's IPC pipe, keeps each frame it receives as its
 * op code and JSON, and answers every frame with one of its own, as the client does.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;

namespace Stubs;

public sealed class DiscordClient : IDisposable
{
    private readonly NamedPipeServerStream _pipe = new("discord-ipc-0", PipeDirection.InOut, 1);
    private readonly List<(int Opcode, string Json)> _frames = new();

    public DiscordClient() => _ = Task.Run(ServeAsync);

    public (int Opcode, string Json)[] Frames
    {
        get { lock (_frames) return _frames.ToArray(); }
    }

    private async Task ServeAsync()
    {
        try
        {
            await _pipe.WaitForConnectionAsync();
            byte[] header = new byte[8];
            while (true)
            {
                await _pipe.ReadExactlyAsync(header);
                int opcode = BinaryPrimitives.ReadInt32LittleEndian(header);
                byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
                await _pipe.ReadExactlyAsync(body);
                lock (_frames) _frames.Add((opcode, Encoding.UTF8.GetString(body)));
                byte[] answer = Encoding.UTF8.GetBytes(opcode == 0 ? "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\"}" : "{\"cmd\":\"SET_ACTIVITY\",\"evt\":null}");
                BinaryPrimitives.WriteInt32LittleEndian(header, 1);
                BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), answer.Length);
                await _pipe.WriteAsync(header);
                await _pipe.WriteAsync(answer);
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException)
        {
        }
    }

    public void Dispose() => _pipe.Dispose();
}
