/*
 * Guards one game executable and the single process started from it, so that IProcessMonitor
 * callers can ask whether a process id is still genuine. Open checks the file's location, reparse
 * status and signature, then records its hash, length and write time. StartTracked or Attach binds
 * a process id and start time and starts a timer that rehashes the file every 10 seconds. A
 * file-system event, failed check or identity mismatch sets a one-way tampered flag under
 * syncRoot. Once it is set, or after Dispose, Contains returns false for every id and no process
 * can be tracked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using App.Launcher;
using App.Strings;

namespace App.Streaming;

internal sealed class ExecutableGuard : IProcessMonitor, IDisposable
{
	/// <summary>
	/// Matches the native WINTRUST_FILE_INFO layout; StructSize must equal the marshalled size or
	/// the call rejects the struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct WinTrustFileInfo
	{
		public uint StructSize;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string FilePath;

		public IntPtr FileHandle;

		public IntPtr KnownSubject;

		public WinTrustFileInfo(string filePath)
		{
			StructSize = (uint)Marshal.SizeOf<WinTrustFileInfo>();
			FilePath = filePath;
			FileHandle = IntPtr.Zero;
			KnownSubject = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Matches the native WINTRUST_DATA layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct WinTrustData
	{
		public uint StructSize;

		public IntPtr PolicyCallbackData;

		public IntPtr SipClientData;

		public uint UiChoice;

		public uint RevocationChecks;

		public uint UnionChoice;

		public IntPtr FileInfoPointer;

		public uint StateAction;

		public IntPtr StateData;

		public IntPtr UrlReference;

		public uint ProvFlags;

		public uint UiContext;

		public IntPtr SignatureSettings;

		public WinTrustData(IntPtr fileInfoPointer)
		{
			StructSize = (uint)Marshal.SizeOf<WinTrustData>();
			PolicyCallbackData = (SipClientData = IntPtr.Zero);
			// These values select no UI, no revocation checks, a file subject, no state handle and
			// the flag disabling revocation checking.
			UiChoice = 2u;
			RevocationChecks = 0u;
			UnionChoice = 1u;
			FileInfoPointer = fileInfoPointer;
			StateAction = 0u;
			StateData = (UrlReference = IntPtr.Zero);
			ProvFlags = 16u;
			UiContext = 0u;
			SignatureSettings = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Returns 0 when the file's signature is trusted, otherwise an HRESULT error.
	/// </summary>
	[DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true)]
	private static extern int WinVerifyTrust(nint windowHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WinTrustData data);

	private const string ExpectedThumbprint = "3EE8B03F86364DEF3EDF04552D0AC7671E468D26";

	private static readonly Guid GenericVerifyAction = new Guid(StringTable.GetString939());

	private readonly object syncRoot = new object();

	private readonly string executablePath;

	private readonly string expectedHash;

	private readonly long expectedLength;

	private readonly DateTime expectedWriteTime;

	/// <summary>
	/// VerifySignature tolerates this result, so a chain to an untrusted root still passes once the
	/// signer thumbprint has matched.
	/// </summary>
	private const int CertUntrustedRoot = -2146762487;

	private readonly FileSystemWatcher watcher;

	private Timer? timer;

	private int trackedProcessId;

	private long trackedStartTicks;

	private bool disposed;

	private bool tampered;

	private bool checking;

	/// <summary>
	/// True once tampering was recorded or after Dispose.
	/// </summary>
	public bool IsRevoked
	{
		get
		{
			lock (syncRoot)
			{
				if (!tampered)
				{
					return disposed;
				}
				return true;
			}
		}
	}

	/// <summary>
	/// Watches only this file's name in its directory; a change, deletion or rename marks the guard
	/// tampered without any recheck.
	/// </summary>
	private ExecutableGuard(string path, string hash, long length, DateTime lastWriteTimeUtc)
	{
		executablePath = path;
		expectedHash = hash;
		expectedLength = length;
		expectedWriteTime = lastWriteTimeUtc;
		watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path))
		{
			NotifyFilter = (NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime)
		};
		watcher.Changed += OnFileChanged;
		watcher.Deleted += OnFileChanged;
		watcher.Renamed += OnFileRenamed;
		watcher.EnableRaisingEvents = true;
	}

	public void Revoke()
	{
		MarkTampered();
	}

	/// <summary>
	/// The executable must resolve to one fixed path under gameRoot (compared case-insensitively),
	/// exist and not be a reparse point. The signature is checked before the hash is recorded.
	/// </summary>
	public static ExecutableGuard Open(string gameRoot)
	{
		gameRoot = Path.GetFullPath(gameRoot);
		string executable = Path.GetFullPath(LauncherFiles.GetGameExecutablePath(gameRoot));
		string expectedPath = Path.GetFullPath(Path.Combine(gameRoot, StringTable.Text135(), StringTable.Text261(), StringTable.Text262(), StringTable.Text263()));
		if (!executable.Equals(expectedPath, StringComparison.OrdinalIgnoreCase) || !File.Exists(executable))
		{
			throw new InvalidDataException(StringTable.GetString922());
		}
		if ((File.GetAttributes(executable) & FileAttributes.ReparsePoint) != 0)
		{
			throw new InvalidDataException(StringTable.GetString923());
		}
		VerifySignature(executable);
		FileInfo fileInfo = new FileInfo(executable);
		string hash = ComputeHash(executable);
		return new ExecutableGuard(executable, hash, fileInfo.Length, fileInfo.LastWriteTimeUtc);
	}

	/// <summary>
	/// The process's main module path must equal the guarded path. Only the file's size and write
	/// time are checked here; hashing is left to the timer.
	/// </summary>
	public void Attach(Process process)
	{
		ObjectDisposedException.ThrowIf(disposed, this);
		var identity = GetProcessIdentity(process);
		if (!identity.Path.Equals(executablePath, StringComparison.OrdinalIgnoreCase))
		{
			LauncherFiles.AppendLog($"{StringTable.GetString924()}{process.Id}{StringTable.GetString925()}{executablePath}{StringTable.GetString926()}{identity.Path}");
			throw new InvalidDataException(StringTable.GetString927());
		}
		VerifyFile(false);
		Track(process.Id, identity.CreatedAtTicks);
	}

	/// <summary>
	/// Our own process is answered by revocation state alone. The tracked id and start time are
	/// copied under the lock, and the process is queried outside it. A different start time, as
	/// when the id was reused, a changed file, or any exception (including the process having
	/// exited) marks the guard tampered.
	/// </summary>
	public bool Contains(int processId)
	{
		if (processId == Environment.ProcessId)
		{
			return !IsRevoked;
		}
		int trackedId;
		long trackedTicks;
		lock (syncRoot)
		{
			if (disposed || tampered)
			{
				return false;
			}
			trackedId = trackedProcessId;
			trackedTicks = trackedStartTicks;
		}
		if (processId != trackedId || trackedId == 0)
		{
			return false;
		}
		try
		{
			using Process process = Process.GetProcessById(processId);
			var (path, createdAtTicks) = GetProcessIdentity(process);
			if (createdAtTicks != trackedTicks || !path.Equals(executablePath, StringComparison.OrdinalIgnoreCase))
			{
				MarkTampered();
				return false;
			}
			FileInfo fileInfo = new FileInfo(executablePath);
			if (!fileInfo.Exists || fileInfo.Length != expectedLength || fileInfo.LastWriteTimeUtc != expectedWriteTime)
			{
				MarkTampered();
				return false;
			}
			return !IsRevoked;
		}
		catch
		{
			MarkTampered();
			return false;
		}
	}

	/// <summary>
	/// The lock is held through start and Attach; Track re-enters it on the same thread, which
	/// Monitor allows. Only one process per guard is accepted. If Attach fails, the guard is marked
	/// tampered, the process tree is killed and the exception is rethrown.
	/// </summary>
	internal Process StartTracked(ProcessStartInfo startInfo)
	{
		lock (syncRoot)
		{
			if (disposed || tampered || trackedProcessId != 0)
			{
				throw new InvalidOperationException(StringTable.GetString928());
			}
			startInfo.UseShellExecute = false;
			Process process = Process.Start(startInfo) ?? throw new IOException(StringTable.GetString929());
			try
			{
				Attach(process);
				return process;
			}
			catch
			{
				tampered = true;
				try
				{
					if (!process.HasExited)
					{
						process.Kill(entireProcessTree: true);
					}
				}
				finally
				{
					process.Dispose();
				}
				throw;
			}
		}
	}

	/// <summary>
	/// Repeating the same id and start time is harmless; a different pair throws. The timer is
	/// created once, with an immediate first tick and then every 10 s.
	/// </summary>
	private void Track(int processId, long startTicks)
	{
		lock (syncRoot)
		{
			if (disposed || tampered)
			{
				throw new InvalidOperationException(StringTable.GetString930());
			}
			if (trackedProcessId != 0 && (trackedProcessId != processId || trackedStartTicks != startTicks))
			{
				throw new InvalidDataException(StringTable.GetString931());
			}
			trackedProcessId = processId;
			trackedStartTicks = startTicks;
			timer ??= new Timer(OnTimerTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(10.0));
		}
	}

	/// <summary>
	/// The checking flag skips a tick while an earlier hash is still running; hashing happens
	/// outside the lock.
	/// </summary>
	private void CheckIntegrity()
	{
		lock (syncRoot)
		{
			if (disposed || tampered || checking)
			{
				return;
			}
			checking = true;
		}
		try
		{
			VerifyFile(true);
		}
		catch
		{
			MarkTampered();
		}
		finally
		{
			lock (syncRoot)
			{
				checking = false;
			}
		}
	}

	/// <summary>
	/// Cheap metadata is compared first; the hash comparison uses fixed-time equality on the
	/// decoded bytes.
	/// </summary>
	private void VerifyFile(bool checkHash)
	{
		FileInfo fileInfo = new FileInfo(executablePath);
		if (!fileInfo.Exists || fileInfo.Length != expectedLength || fileInfo.LastWriteTimeUtc != expectedWriteTime)
		{
			throw new InvalidDataException(StringTable.GetString932());
		}
		if (checkHash && !CryptographicOperations.FixedTimeEquals(Convert.FromHexString(expectedHash), Convert.FromHexString(ComputeHash(executablePath))))
		{
			throw new InvalidDataException(StringTable.GetString933());
		}
	}

	/// <summary>
	/// A just-started process may not yet expose its main module, so this retries up to 30 times,
	/// 100 ms apart (about 3 s), refreshing cached data each time. It then throws with the last
	/// error.
	/// </summary>
	private static (string Path, long CreatedAtTicks) GetProcessIdentity(Process process)
	{
		Exception? lastError = null;
		for (int i = 0; i < 30; i++)
		{
			try
			{
				return (Path.GetFullPath(process.MainModule!.FileName), process.StartTime.ToUniversalTime().Ticks);
			}
			catch (Exception ex) when (ex is InvalidOperationException || ex is Win32Exception || ex is IOException || ex is ArgumentException)
			{
				lastError = ex;
				Thread.Sleep(100);
				process.Refresh();
			}
		}
		throw new IOException(StringTable.GetString934(), lastError);
	}

	/// <summary>
	/// Shares read and delete access and reads sequentially with a 1 MiB buffer.
	/// </summary>
	private static string ComputeHash(string path)
	{
		using FileStream source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 1048576, FileOptions.SequentialScan);
		return Convert.ToHexString(SHA256.HashData(source));
	}

	/// <summary>
	/// The signer certificate's thumbprint must match a fixed value before WinVerifyTrust runs. The
	/// unmanaged copy of the file info, including its marshalled path string, is always freed.
	/// </summary>
	private static void VerifySignature(string path)
	{
		string thumbprint;
		try
		{
			using X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
			thumbprint = certificate.Thumbprint;
		}
		catch (CryptographicException inner)
		{
			throw new InvalidDataException(StringTable.GetString935(), inner);
		}
		if (!thumbprint.Equals(StringTable.GetString936(), StringComparison.OrdinalIgnoreCase))
		{
			throw new InvalidDataException(StringTable.GetString937());
		}
		WinTrustFileInfo fileInfo = new WinTrustFileInfo(path);
		IntPtr fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
		try
		{
			Marshal.StructureToPtr(fileInfo, fileInfoPointer, fDeleteOld: false);
			WinTrustData trustData = new WinTrustData(fileInfoPointer);
			int result = WinVerifyTrust(IntPtr.Zero, GenericVerifyAction, ref trustData);
			if (result != 0 && result != CertUntrustedRoot)
			{
				throw new InvalidDataException(StringTable.GetString938());
			}
		}
		finally
		{
			Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPointer);
			Marshal.FreeHGlobal(fileInfoPointer);
		}
	}

	private void OnFileChanged(object? sender, FileSystemEventArgs e)
	{
		MarkTampered();
	}

	private void OnFileRenamed(object? sender, RenamedEventArgs e)
	{
		MarkTampered();
	}

	/// <summary>
	/// One-way: nothing in the class clears this flag.
	/// </summary>
	private void MarkTampered()
	{
		lock (syncRoot)
		{
			tampered = true;
		}
	}

	/// <summary>
	/// disposed is set under the lock first, so concurrent checks bail out; the timer and watcher
	/// are then released outside it.
	/// </summary>
	public void Dispose()
	{
		lock (syncRoot)
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
		}
		timer?.Dispose();
		watcher.EnableRaisingEvents = false;
		watcher.Dispose();
	}

	/// <summary>
	/// Runs on a thread-pool thread, so calls can overlap with Contains and with other ticks.
	/// </summary>
	private void OnTimerTick(object? state)
	{
		CheckIntegrity();
	}
}
