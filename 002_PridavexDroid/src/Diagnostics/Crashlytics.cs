/*
 * Hooks the process-wide exception events to the core logger. Unhandled exceptions are logged as
 * critical and unobserved task exceptions as errors.
 */
using Microsoft.Extensions.Logging;
using Pridavex.Core.Diagnostics;

namespace Pridavex.Droid.Diagnostics
{
    /// <summary>
    /// Writes unhandled and unobserved exceptions to the app log.
    /// </summary>
    public static class Crashlytics
    {
        /// <summary>
        /// The handlers added here are never removed, so this belongs in one-time startup code.
        /// </summary>
        public static void Init()
        {
            var log = CoreLoggerFactory.Default.CreateLogger(nameof(Crashlytics));

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                log.LogCritical(args.ExceptionObject as Exception, "Unhandled exception");
            TaskScheduler.UnobservedTaskException += (sender, args) =>
                log.LogError(args.Exception, "Unobserved task exception");
        }
    }
}
