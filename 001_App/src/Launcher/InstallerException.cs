/*
 * IOException subtype thrown when a leftover uninstall entry blocks driver installation.
 */
using System.IO;

namespace App.Launcher;

public sealed class InstallerException : IOException
{
	public InstallerException(string message)
		: base(message)
	{
	}
}
