/*
 * Installs and removes a filesystem driver from an MSI package embedded as a manifest resource,
 * launching a tool from the Windows system directory through the shell and waiting for it to exit.
 * Install unpacks license texts and the package into a work folder under the launcher data
 * directory. It checks the package's SHA-256, then decides success by whether the driver file
 * exists and the native library loads, not by exit code alone. Uninstall records the current boot
 * time in a marker file, and while that marker matches the running boot, installation is refused
 * and IsInstalled reports false. Progress lines go to an append-only log whose path appears in
 * most error messages.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using App.Archives;
using App.Strings;
using Microsoft.Win32;

namespace App.Launcher;

public static class DokanInstaller
{
	private const string MsiResourceName = "ScumLauncher.ThirdParty.Dokan_x64.msi";

	private const string LgplResourceName = "ScumLauncher.ThirdParty.Dokany.LGPL.txt";

	private const string MitResourceName = "ScumLauncher.ThirdParty.Dokany.MIT.txt";

	private const string MsiSha256 = "69FF8CB37BFEC3A75921C85FFD1C6370B50A9EC4ECEF2CF3A009D488DCBF5465";

	/// <summary>
	/// Also passed as the last installer argument, so installer output and the Log lines here end
	/// up under the same path.
	/// </summary>
	public static string LogPath => Path.Combine(LauncherFiles.DataDirectory, StringTable.Text190());

	/// <summary>
	/// Holds the boot time recorded by a successful Uninstall; IsRebootPending compares it with the
	/// current boot.
	/// </summary>
	private static string UninstallMarkerPath => Path.Combine(LauncherFiles.DataDirectory, StringTable.Text191());

	/// <summary>
	/// The order of checks matters: licenses are written first, then a pending reboot, a working
	/// driver, stray driver files and a stale uninstall entry are each ruled out before anything is
	/// extracted or run.
	/// </summary>
	public static void Install()
	{
		string workDirectory = Path.Combine(LauncherFiles.DataDirectory, StringTable.Text192(), StringTable.Text193());
		Directory.CreateDirectory(workDirectory);
		ExtractLicenses(workDirectory);
		string packagePath = Path.Combine(workDirectory, StringTable.Text194());
		if (IsRebootPending())
		{
			throw new IOException(StringTable.Text195());
		}
		// A working driver makes the call succeed at once; removing a leftover package is
		// best-effort and failures are ignored.
		if (IsInstalled())
		{
			Log(StringTable.Text196());
			try
			{
				File.Delete(packagePath);
				return;
			}
			catch
			{
				return;
			}
		}
		// Driver files exist but IsInstalled was false, so the library did not load; running the
		// installer again is refused.
		if (AreDriverFilesPresent())
		{
			throw new IOException(StringTable.Text197() + LogPath);
		}
		if (HasUninstallEntry())
		{
			throw CreateInstallerException();
		}
		ExtractMsi(packagePath);
		// The package is opened with the expected hash and its current length and kept open until
		// the installer has exited.
		using (Updater.LockedStream lockedPackage = Updater.OpenVerifiedPackage(packagePath, StringTable.Text198(), new FileInfo(packagePath).Length))
		{
			// UseShellExecute must be true for Verb to take effect.
			ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, StringTable.Text199()))
			{
				UseShellExecute = true,
				Verb = StringTable.Text200(),
				WorkingDirectory = workDirectory
			};
			processStartInfo.ArgumentList.Add(StringTable.Text201());
			processStartInfo.ArgumentList.Add(packagePath);
			processStartInfo.ArgumentList.Add(StringTable.Text202());
			processStartInfo.ArgumentList.Add(StringTable.Text203());
			processStartInfo.ArgumentList.Add(StringTable.Text204());
			processStartInfo.ArgumentList.Add(StringTable.Text205());
			processStartInfo.ArgumentList.Add(LogPath);
			Log(StringTable.Text206());
			try
			{
				using Process process = Process.Start(processStartInfo) ?? throw new IOException(StringTable.Text207());
				process.WaitForExit();
				Log(StringTable.Text208() + process.ExitCode + StringTable.Text027());
				// 0, 1641 and 3010 are the Windows Installer success codes (plain, reboot started,
				// reboot required). Any other code is reinterpreted from the system state, so a
				// failing exit with a loadable driver still returns, without deleting the package.
				if (process.ExitCode != 0 && process.ExitCode != 1641 && process.ExitCode != 3010)
				{
					if (IsInstalled())
					{
						return;
					}
					if (AreDriverFilesPresent())
					{
						throw new IOException(StringTable.Text209() + process.ExitCode + StringTable.Text210() + LogPath);
					}
					if (HasUninstallEntry())
					{
						throw CreateInstallerException();
					}
					throw new IOException(StringTable.Text211() + process.ExitCode + StringTable.Text210() + LogPath);
				}
			}
			catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
			{
				throw new OperationCanceledException(StringTable.Text212(), ex);
			}
			// Checked even after a success code; for example, exit 3010 with a library that will
			// not load until restart ends here with an exception.
			if (!IsInstalled())
			{
				throw new IOException(StringTable.Text213() + LogPath);
			}
		}
		try
		{
			File.Delete(packagePath);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns false during a pending reboot even when the driver is fully present; otherwise the
	/// file must exist and the library must load.
	/// </summary>
	public static bool IsInstalled()
	{
		if (IsRebootPending())
		{
			return false;
		}
		if (!File.Exists(Path.Combine(Environment.SystemDirectory, StringTable.Text214(), StringTable.Text215())))
		{
			return false;
		}
		return DokanLibraryLoader.TryLoad();
	}

	/// <summary>
	/// Does nothing while IsInstalled is true; with no uninstall entry left it only clears the
	/// marker.
	/// </summary>
	public static void Uninstall()
	{
		if (IsInstalled())
		{
			return;
		}
		if (!HasUninstallEntry())
		{
			DeleteUninstallMarker();
			return;
		}
		ProcessStartInfo processStartInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, StringTable.Text216()))
		{
			UseShellExecute = true,
			Verb = StringTable.Text200(),
			WorkingDirectory = Environment.SystemDirectory
		};
		processStartInfo.ArgumentList.Add(StringTable.Text217());
		processStartInfo.ArgumentList.Add(StringTable.Text218());
		try
		{
			using Process process = Process.Start(processStartInfo) ?? throw new IOException(StringTable.Text219());
			process.WaitForExit();
			// A nonzero exit code is tolerated when the uninstall entry is gone anyway.
			if (process.ExitCode != 0 && HasUninstallEntry())
			{
				throw new IOException(StringTable.Text220() + process.ExitCode + StringTable.Text027());
			}
			Directory.CreateDirectory(LauncherFiles.DataDirectory);
			// Written with the invariant culture so IsRebootPending can parse it back with
			// long.TryParse.
			File.WriteAllText(UninstallMarkerPath, GetBootTimeTicks().ToString(CultureInfo.InvariantCulture));
			Log(StringTable.Text221());
		}
		catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
		{
			throw new OperationCanceledException(StringTable.Text222(), ex);
		}
	}

	/// <summary>
	/// Requires both files; either one alone counts as absent.
	/// </summary>
	private static bool AreDriverFilesPresent()
	{
		if (File.Exists(Path.Combine(Environment.SystemDirectory, StringTable.Text223())))
		{
			return File.Exists(Path.Combine(Environment.SystemDirectory, StringTable.Text214(), StringTable.Text215()));
		}
		return false;
	}

	/// <summary>
	/// Only the key's existence in HKLM matters; access errors count as no entry.
	/// </summary>
	private static bool HasUninstallEntry()
	{
		try
		{
			using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(StringTable.Text224());
			return registryKey != null;
		}
		catch
		{
			return false;
		}
	}

	private static InstallerException CreateInstallerException()
	{
		return new InstallerException(StringTable.Text225());
	}

	/// <summary>
	/// Current time minus uptime; two calls in one session differ slightly, which is why
	/// IsRebootPending uses a tolerance.
	/// </summary>
	private static long GetBootTimeTicks()
	{
		return DateTime.UtcNow.Subtract(TimeSpan.FromMilliseconds(Environment.TickCount64)).Ticks;
	}

	/// <summary>
	/// Example: the marker holds boot time T; later in the same session the recomputed value is
	/// within 2 minutes of T, so this returns true. After a restart the boot time is later by far
	/// more, so the marker is deleted and this returns false. Unparseable content also deletes it,
	/// and any error yields false.
	/// </summary>
	private static bool IsRebootPending()
	{
		try
		{
			if (!File.Exists(UninstallMarkerPath))
			{
				return false;
			}
			if (!long.TryParse(File.ReadAllText(UninstallMarkerPath), out var bootTicks))
			{
				DeleteUninstallMarker();
				return false;
			}
			if (Math.Abs(GetBootTimeTicks() - bootTicks) < TimeSpan.FromMinutes(2.0).Ticks)
			{
				return true;
			}
			DeleteUninstallMarker();
			return false;
		}
		catch
		{
			return false;
		}
	}

	private static void DeleteUninstallMarker()
	{
		try
		{
			File.Delete(UninstallMarkerPath);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Logging never throws; the directory is created on each call in case it was removed.
	/// </summary>
	private static void Log(string message)
	{
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
			File.AppendAllText(LogPath, DateTimeOffset.Now.ToString(StringTable.Text226()) + StringTable.Text227() + message + Environment.NewLine);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Hashes the embedded resource stream directly, without writing it to disk.
	/// </summary>
	public static void VerifyMsi()
	{
		using Stream stream = OpenResource(StringTable.Text228());
		if (!Convert.ToHexString(SHA256.HashData(stream)).Equals(StringTable.Text198(), StringComparison.Ordinal))
		{
			throw new InvalidDataException(StringTable.Text229());
		}
	}

	/// <summary>
	/// Writes to a temporary sibling, flushes to disk, and rehashes the bytes read back. Only a
	/// match replaces packagePath, so that path never receives unverified content; a mismatch
	/// deletes the temporary file.
	/// </summary>
	private static void ExtractMsi(string packagePath)
	{
		string tempPath = packagePath + StringTable.Text095();
		using (Stream source = OpenResource(StringTable.Text228()))
		{
			using FileStream destination = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
			source.CopyTo(destination);
			destination.Flush(flushToDisk: true);
		}
		if (!Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(tempPath))).Equals(StringTable.Text198(), StringComparison.Ordinal))
		{
			File.Delete(tempPath);
			throw new InvalidDataException(StringTable.Text229());
		}
		File.Move(tempPath, packagePath, overwrite: true);
	}

	/// <summary>
	/// Two texts come from resources; the third file is written from a string and a newline.
	/// </summary>
	private static void ExtractLicenses(string directory)
	{
		ExtractResource(StringTable.Text230(), Path.Combine(directory, StringTable.Text231()));
		ExtractResource(StringTable.Text232(), Path.Combine(directory, StringTable.Text233()));
		File.WriteAllText(Path.Combine(directory, StringTable.Text234()), StringTable.Text235() + Environment.NewLine);
	}

	/// <summary>
	/// FileMode.Create truncates an existing file; other readers may keep it open while it is
	/// written.
	/// </summary>
	private static void ExtractResource(string resourceName, string targetPath)
	{
		using Stream source = OpenResource(resourceName);
		using FileStream destination = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.Read);
		source.CopyTo(destination);
	}

	/// <summary>
	/// A missing resource becomes an InvalidDataException naming it, rather than a null stream.
	/// </summary>
	private static Stream OpenResource(string resourceName)
	{
		return Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName) ?? throw new InvalidDataException(StringTable.Text236() + resourceName + StringTable.Text027());
	}
}
