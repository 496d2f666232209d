using System.Security.Principal;
using System.Text;
using App.Archives;
using DokanNet;
using Xunit;

namespace App.Core.Tests;

/// <summary>Requests to the mods' mount as the Dokan driver hands them on for the launcher's own process.</summary>
public sealed class MountTests : TempFolder
{
    private sealed class Request : IDokanFileInfo
    {
        public object? Context { get; set; }
        public bool DeletePending { get; set; }
        public bool IsDirectory { get; set; }
        public bool NoCache => false;
        public bool PagingIo => false;
        public int ProcessId => Environment.ProcessId;
        public bool SynchronousIo => false;
        public bool WriteToEndOfFile => false;
        public WindowsIdentity GetRequestor() => throw new NotSupportedException();
        public bool TryResetTimeout(int milliseconds) => false;
    }

    [Fact]
    public void AWriteAtTheEndOfFileOffsetAppendsToAScratchFile()
    {
        using var mount = new MirrorFileSystem([], Path.Combine(Root, "state"), Path.Combine(Root, "game"), Path.Combine(Root, "audit.log"));
        var request = new Request();
        const string name = @"\saved.txt";
        Assert.Equal(DokanResult.Success, mount.CreateFile(name, DokanNet.FileAccess.GenericWrite, FileShare.Read, FileMode.Create, FileOptions.None, FileAttributes.Normal, request));
        try
        {
            Assert.Equal(DokanResult.Success, mount.WriteFile(name, "abc"u8.ToArray(), out _, 0, request));
            Assert.Equal(DokanResult.Success, mount.WriteFile(name, "de"u8.ToArray(), out int written, -1, request));
            byte[] buffer = new byte[16];
            Assert.Equal(DokanResult.Success, mount.ReadFile(name, buffer, out int read, 0, request));
            Assert.Equal((2, "abcde"), (written, Encoding.ASCII.GetString(buffer, 0, read)));
        }
        finally
        {
            mount.CloseFile(name, request);
        }
    }
}
