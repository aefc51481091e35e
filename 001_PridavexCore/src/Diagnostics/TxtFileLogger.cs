/*
 * Logger that writes one line per entry, holding the local time, level and category, to a shared
 * writer and flushes it at once.
 */
using Microsoft.Extensions.Logging;

namespace Pridavex.Core.Diagnostics;

public class TxtFileLogger : ILogger
{
	private readonly string name;
	private readonly TextWriter textWriter;

	public TxtFileLogger(string name, TextWriter textWriter)
	{
		this.name = name;
		this.textWriter = textWriter;
	}

	public IDisposable BeginScope<TState>(TState state)
	{
		// Scopes are not supported; callers get null back.
		return default!;
	}

	public bool IsEnabled(LogLevel logLevel)
	{
		// Uses the factory's fixed Debug minimum, so Trace entries are dropped before formatting.
		return logLevel >= CoreLoggerFactory.MinLogLevel;
	}


	public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
	{
		if (!IsEnabled(logLevel)) return;

		var message = formatter(state, exception);
		// The loggers of one provider share the writer, so each line is written under its lock.
		lock (textWriter)
		{
			textWriter.WriteLine($"[{DateTime.Now}] [{logLevel}] [{name}] {message}");
			textWriter.Flush();
		}
	}
}
