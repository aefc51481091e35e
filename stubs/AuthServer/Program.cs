// Stand-in for the sign-in server ("home realm") the app registers with, fetches sign-in requests
// from and answers; it also activates soft tokens. It listens on https://localhost:PORT.
using System.Runtime.InteropServices;

namespace Pridavex.AuthServer;

/// <summary>
/// Starts the server on the port given with --port (5443 by default) and reads admin commands
/// from standard input until Ctrl+C or SIGTERM.
/// </summary>
public static class Program
{
    public const int DefaultPort = 5443;

    public static async Task<int> Main(string[] args)
    {
        var port = DefaultPort;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out var parsed))
            {
                port = parsed;
                i++;
            }
            else if (args[i].StartsWith("--port=", StringComparison.Ordinal) && int.TryParse(args[i]["--port=".Length..], out parsed))
            {
                port = parsed;
            }
            else
            {
                Console.Error.WriteLine("usage: AuthServer [--port N]");
                return 2;
            }
        }

        var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, ctx => { ctx.Cancel = true; stopped.TrySetResult(); });
        using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; stopped.TrySetResult(); });

        await using var host = await AuthServerHost.StartAsync(port);
        Console.WriteLine($"Sign-in server listening on https://{host.HomeRealm}");
        AdminConsole.PrintHelp(Console.Out);

        var console = new AdminConsole(host.State, Console.Out);
        _ = Task.Run(() => console.Run(Console.In, stopped));

        await stopped.Task;
        Console.WriteLine("Stopping.");
        return 0;
    }
}
