// Stand-in sign-in server: starts and stops the HTTPS host that serves the app's calls and the admin routes.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace Pridavex.AuthServer;

/// <summary>
/// A running server: its port, its in-memory state and a way to stop it. Tests start it in their
/// own process with <see cref="StartAsync"/>.
/// </summary>
public sealed class AuthServerHost : IAsyncDisposable
{
    public const string CertificateFileName = "localhost.crt";
    public const string KeyFileName = "localhost.key";

    private readonly WebApplication app;

    private AuthServerHost(WebApplication app, int port, AuthServerState state)
    {
        this.app = app;
        Port = port;
        State = state;
    }

    public int Port { get; }

    /// <summary>
    /// The value the app gets as the link's hr= and uses as host:port.
    /// </summary>
    public string HomeRealm => State.HomeRealm;

    public AuthServerState State { get; }

    /// <summary>
    /// Listens on https://localhost:port (IPv4 and IPv6 loopback). Port 0 picks a free port. Without a
    /// certificate the one made by make-cert.sh is loaded (see <see cref="LoadCertificate"/>).
    /// </summary>
    public static async Task<AuthServerHost> StartAsync(int port, X509Certificate2 certificate = null)
    {
        certificate ??= LoadCertificate();
        if (port == 0)
        {
            port = FindFreePort();
        }

        var state = new AuthServerState($"localhost:{port}");

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
        {
            Args = [],
            ContentRootPath = AppContext.BaseDirectory
        });
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.ListenLocalhost(port, listen =>
            {
                listen.Protocols = HttpProtocols.Http1AndHttp2;
                listen.UseHttps(certificate);
            });
        });

        var app = builder.Build();
        ApiRoutes.Map(app, state);
        AdminRoutes.Map(app, state);

        await app.StartAsync();
        return new AuthServerHost(app, port, state);
    }

    /// <summary>
    /// Loads cert/localhost.crt and cert/localhost.key from the given folder, or else from the first
    /// cert/ or stubs/AuthServer/cert/ folder found beside the program or above it.
    /// </summary>
    public static X509Certificate2 LoadCertificate(string certificateDirectory = null)
    {
        certificateDirectory ??= FindCertificateDirectory()
            ?? throw new FileNotFoundException("No localhost certificate found; run stubs/AuthServer/make-cert.sh first.");
        var pem = X509Certificate2.CreateFromPemFile(
            Path.Combine(certificateDirectory, CertificateFileName),
            Path.Combine(certificateDirectory, KeyFileName));
        // The key is re-imported through PKCS#12 so that TLS can use it on every platform.
        return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
    }

    public Task StopAsync() => app.StopAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    private static string FindCertificateDirectory()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                foreach (var candidate in new[] { Path.Combine(dir.FullName, "cert"), Path.Combine(dir.FullName, "stubs", "AuthServer", "cert") })
                {
                    if (File.Exists(Path.Combine(candidate, CertificateFileName)) && File.Exists(Path.Combine(candidate, KeyFileName)))
                    {
                        return candidate;
                    }
                }
            }
        }

        return null;
    }

    private static int FindFreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
