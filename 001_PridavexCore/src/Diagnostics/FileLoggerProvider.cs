using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Pridavex.Core.Diagnostics;

public sealed class FileLoggerProvider : ILoggerProvider
{
	/// <summary>
	/// The file is trimmed before it is opened for append, so old entries are cut once per provider
	/// instance.
	/// </summary>
	public FileLoggerProvider(string logsFilePath, int logsToKeep)
	{
		TrySanitizeLogsFile(logsFilePath, logsToKeep);

		// Do not use using blocks for the stream. We need file exists early on the application life, and it will be closed when the app exits.
		_fileStreamWriter = new StreamWriter(logsFilePath, true);
	}

	public ILogger CreateLogger(string categoryName)
	{
		// All loggers share this one writer, and disposing the provider closes it for every one of
		// them.
		return new TxtFileLogger(categoryName, _fileStreamWriter);
	}

	private readonly StreamWriter _fileStreamWriter;

	public void Dispose()
	{
		_fileStreamWriter.Dispose();
	}

	private static void TrySanitizeLogsFile(string logsFilePath, int logsEntriesToKeep)
	{
		// Take last inserted "keep" number of entries and then flush and write back to the same file.
		if (File.Exists(logsFilePath))
		{
			var lines = File.ReadAllLines(logsFilePath);
			// Trims by line, not by log entry, so a multi-line message counts once for each of its
			// lines.
			File.WriteAllLines(logsFilePath, lines.TakeLast(logsEntriesToKeep));
		}
	}
}
