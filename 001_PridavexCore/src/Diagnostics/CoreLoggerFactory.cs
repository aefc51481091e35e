/*
 * Builds one shared logger factory on first use. It writes to the app's text log file and also
 * includes a no-op provider, at Debug level and above.
 */
using Pridavex.Core.Services.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace Pridavex.Core.Diagnostics;

public static class CoreLoggerFactory
{
	/// <summary>
	/// Created once, thread-safely, on the first Default access; IAppFiles must already be
	/// registered with the IoC container by then.
	/// </summary>
	private static readonly Lazy<ILoggerFactory> LazyInstance = new (CreateInstance, true);
	public const LogLevel MinLogLevel = LogLevel.Debug;
	private static readonly ILoggerProvider DebugLoggerProvider =
		Microsoft.Extensions.Logging.Abstractions.NullLoggerProvider.Instance;

	public static ILoggerFactory Default => LazyInstance.Value;

	private static ILoggerFactory CreateInstance()
	{
		var logsFilePath = Mvx.IoCProvider.Resolve<IAppFiles>().GetAbsoluteTxtLogPath();

		// The provider trims the log file to its last 250 lines when created.
		const int logsToKeep = 250;

		return LoggerFactory.Create(builder => builder.AddProvider(DebugLoggerProvider)
													  .AddProvider(
														   new FileLoggerProvider(logsFilePath, logsToKeep))
													  .SetMinimumLevel(MinLogLevel));
	}
}
