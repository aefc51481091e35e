// Stand-in sign-in server: host lifetime that leaves Ctrl+C and SIGTERM to the program around it.
namespace Pridavex.AuthServer;

/// <summary>
/// Starts and stops when told, without hooking console signals or printing status lines, so a
/// test process can host the server.
/// </summary>
internal sealed class QuietLifetime : IHostLifetime
{
    public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
