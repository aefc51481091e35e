using Android.StandIn;
using Pridavex.AuthServer;
using Pridavex.Core.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Pridavex.Device.Tests;

/// <summary>
/// A phone with an empty data folder of its own; the app is started the way the phone starts it.
/// </summary>
public static class PhoneFixture
{
    public static Device StartPhone()
    {
        Phone.Reset();
        var device = new Device(Directory.CreateTempSubdirectory("pridavex-phone").FullName, "firebase-token-of-this-phone", 52.37, 4.89);
        device.Start();
        return device;
    }

    /// <summary>
    /// The sign-in server on a free loopback port; the soft-token activation address setting points
    /// at it.
    /// </summary>
    public static AuthServerHost StartServer()
    {
        var server = AuthServerHost.StartAsync(0).GetAwaiter().GetResult();
        TokenValidationService.SoftTokenServiceAddress = server.HomeRealm;
        return server;
    }

    /// <summary>
    /// Closes the app and starts it again on the same data folder.
    /// </summary>
    public static void Restart(Device device)
    {
        Phone.Reset();
        device.Start();
    }

    /// <summary>
    /// Waits until the screen shows the text, as a person looks again after a moment.
    /// </summary>
    public static string WaitForScreen(Device device, string text, int seconds = 15)
    {
        var screen = device.Execute("screen");
        for (var i = 0; i < seconds * 5 && !screen.Contains(text); i++)
        {
            Thread.Sleep(200);
            screen = device.Execute("screen");
        }

        return screen;
    }

    /// <summary>
    /// Looks again every 200 ms for up to 15 s until the find gives something; null when it never does.
    /// </summary>
    public static T WaitFor<T>(Func<T> find) where T : class
    {
        var found = find();
        for (var i = 0; i < 75 && found == null; i++)
        {
            Thread.Sleep(200);
            found = find();
        }

        return found;
    }
}
