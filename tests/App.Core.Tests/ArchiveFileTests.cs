using System.Buffers.Binary;
using System.Security.Cryptography;
using App.Launcher;
using App.Streaming;
using App.Strings;
using Xunit;

namespace App.Core.Tests;

public sealed class ArchiveFileTests : TempFolder
{
    /// <summary>
    /// Test double of the native key session: AES-GCM per block, the block index as nonce, and a
    /// failed tag reported as InvalidDataException as the native session reports it.
    /// </summary>
    private sealed class AesSession(byte[] key) : ISession, IActivity
    {
        private static readonly byte[] Mac = SHA256.HashData("header mac"u8);

        public ISession Chain() => this;
        public IActivity OpenActivity() => this;
        public ReadOnlyMemory<byte> GetHeaderMac() => Mac;
        public void Run() { }
        public void Dispose() { }

        public void Decrypt(byte[] header, uint block, byte[] input, int length, byte[] checksum, byte[] output)
        {
            using var aes = new AesGcm(key, 16);
            try
            {
                aes.Decrypt(Nonce(block), input.AsSpan(0, length), checksum, output.AsSpan(0, length));
            }
            catch (AuthenticationTagMismatchException)
            {
                throw new InvalidDataException("tag");
            }
        }

        public byte[] Encrypt(byte[] plain)
        {
            using var output = new MemoryStream();
            output.Write("SPVEP01"u8);
            output.Write(BitConverter.GetBytes(ChunkedFileStream.BlockSize));
            output.Write(BitConverter.GetBytes((long)plain.Length));
            output.Write(Mac);
            output.Write(new byte[ChunkedFileStream.HeaderBytes - 51]);
            using var aes = new AesGcm(key, 16);
            byte[] tag = new byte[16], cipher = new byte[plain.Length];
            aes.Encrypt(Nonce(0), plain, cipher, tag);
            output.Write(tag);
            output.Write(cipher);
            return output.ToArray();
        }

        private static byte[] Nonce(uint block)
        {
            byte[] nonce = new byte[12];
            BinaryPrimitives.WriteUInt32LittleEndian(nonce, block);
            return nonce;
        }
    }

    [Fact]
    public async Task AnEncryptedPackageVerifiesOnlyWhileItsBlocksAndLengthAreIntact()
    {
        var session = new AesSession(RandomNumberGenerator.GetBytes(32));
        byte[] plain = RandomNumberGenerator.GetBytes(1000);
        string sha256 = Convert.ToHexString(SHA256.HashData(plain));
        string path = Path.Combine(Root, "package");
        byte[] encrypted = session.Encrypt(plain);
        File.WriteAllBytes(path, encrypted);

        Assert.Equal(encrypted.Length, ArchiveFile.GetEncryptedLength(plain.Length));
        Assert.True(ArchiveFile.TryVerifyHeader(path, plain.Length));
        Assert.True(await ArchiveFile.VerifyStreamHashAsync(path, session, plain.Length, sha256, default));
        Assert.False(await ArchiveFile.VerifyStreamHashAsync(path, session, plain.Length, new string('0', 64), default));

        encrypted[^1] ^= 1;
        File.WriteAllBytes(path, encrypted);
        Assert.False(await ArchiveFile.VerifyStreamHashAsync(path, session, plain.Length, sha256, default));

        File.WriteAllBytes(path, encrypted[..^1]);
        Assert.False(ArchiveFile.TryVerifyHeader(path, plain.Length));
        Assert.False(await ArchiveFile.VerifyStreamHashAsync(path, session, plain.Length, sha256, default));
    }

    [Fact]
    public async Task DecryptingOntoAFileThatIsAlreadyThereLeavesThatFileAsItWas()
    {
        string input = Write("mod.pak.enc", StringTable.Text098() + new string('0', 64));
        string output = Write("mod.pak", "the player's own file");
        var mod = new ModFileEntry { FileName = "mod.pak", SizeBytes = 1, Sha256 = new string('0', 64) };

        await Assert.ThrowsAsync<IOException>(() => EncryptedFile.DecryptFileAsync(input, output, mod));
        Assert.Equal("the player's own file", File.ReadAllText(output));
    }
}
