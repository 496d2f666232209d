using SecureBuffers;

namespace App.Archives;

/// <summary>
/// Where one package file is fetched from, and, for a file served encrypted, the content key it
/// is decrypted with. Disposing it releases this reference to the key.
/// </summary>
internal sealed class ResolvedDownload(string url, bool encrypted, SecureBufferHandle? contentKey) : IDisposable
{
    public SecureBufferHandle? ContentKey { get; } = contentKey;

    public string GetUrl() => url;

    public bool IsEncrypted() => encrypted;

    public void Dispose() => ContentKey?.Dispose();
}
