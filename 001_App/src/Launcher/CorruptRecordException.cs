namespace App.Launcher;

/// <summary>
/// The control server answered a session call with a status that is neither success nor a
/// back-off. The numeric status travels as the exception's HResult.
/// </summary>
internal sealed class CorruptRecordException(string message, int statusCode) : IOException(message, statusCode);
