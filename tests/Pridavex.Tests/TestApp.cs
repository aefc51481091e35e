/*
 * Builds the app for the tests. TestApp.Start initialises the MvvmCross container and registers
 * files under a temporary folder, the two database services, in-memory storage and call-recording
 * proxies. It then runs the app's own Initialize and registers push and location services built
 * from what is in the container by then. TestApp is also the view presenter, so every navigation
 * lands in Shown. StartServerAsync and ReadLog give tests the sign-in server and the log text.
 * MemoryStorage and Fake<T> are the storage and proxy types that Start registers.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Pridavex.AuthServer;
using Pridavex.Core;
using Pridavex.Core.Helpers;
using Pridavex.Core.Interfaces.Cryptography;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Xunit;

// The app's container, secure storage and push service state are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pridavex.Tests;

/// <summary>
/// The app's services registered the way the platform setup does, over in-memory secure storage and
/// a fresh database; each Start rebuilds the container. It also plays the view presenter: a shown
/// view model is recorded and told its view appeared.
/// </summary>
public sealed class TestApp : IMvxViewPresenter
{
    /// <summary>
    /// One temporary folder per test process. Each Start makes its own subfolder for the database,
    /// but the log file sits in Root itself.
    /// </summary>
    private static readonly string Root = Directory.CreateTempSubdirectory("pridavex-tests-").FullName;

    static TestApp()
    {
        // Deletes the folder when the process exits, ignoring an IOException such as one caused by
        // a file still held open.
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        };
    }

    public MemoryStorage Storage { get; } = new();

    /// <summary>
    /// Names of the prompt service methods called, in order.
    /// </summary>
    public List<string> Prompts { get; } = new();

    public List<IMvxViewModel> Shown { get; } = new();

    public static TestApp Start()
    {
        var app = new TestApp();
        var ioc = MvxIoCProvider.Initialize();
        // A new Guid folder per Start keeps the database files of different tests apart.
        var files = new AppFiles(Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName);
        ioc.RegisterSingleton<IAppFiles>(files);
        ioc.RegisterSingleton<IHomeRealmDbService>(new HomeRealmDbService(files));
        ioc.RegisterSingleton<ISoftTokenDbService>(new SoftTokenDbService(files));
        // Every prompt call is recorded by name into app.Prompts, and the same proxy is handed to
        // the push and location services below.
        var prompt = Fake<IPromptService>.Create(app.Prompts);
        ioc.RegisterSingleton(prompt);
        ioc.RegisterSingleton<IStorageService>(app.Storage);
        ioc.RegisterSingleton(Fake<IClipboardService>.Create());
        ioc.RegisterSingleton(Fake<INotificationsPermission>.Create());
        ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
        // Registered as the presenter, so a navigation ends in Show below.
        ioc.RegisterSingleton<IMvxViewPresenter>(app);

        // The registrations after this line need ICryptographyService, which is resolved only once
        // App.Initialize has run.
        new App().Initialize();

        // The push service shares the app's storage object, so tests can read its push data
        // through app.Storage.
        ioc.RegisterSingleton<IPushService>(new TestPushService(ioc.Resolve<ICryptographyService>(), app.Storage, ioc.Resolve<IHomeRealmDbService>(), prompt));
        ioc.RegisterSingleton<ILocationService>(new LocationService(Fake<IMvxLocationWatcher>.Create(), prompt));
        return app;
    }

    /// <summary>
    /// The sign-in server stand-in on a free loopback port, with the certificate make-cert.sh made.
    /// </summary>
    public static async Task<AuthServerHost> StartServerAsync()
    {
        // Port 0 lets the system pick a free port, and the certificate is found from this source
        // file's location.
        var server = await AuthServerHost.StartAsync(0, AuthServerHost.LoadCertificate(Path.Combine(RepoDir(), "stubs", "AuthServer", "cert")));
        // The server's output is thrown away.
        server.State.Output = TextWriter.Null;
        return server;
    }

    /// <summary>
    /// The text log so far, read while the app keeps it open for writing.
    /// </summary>
    public static string ReadLog()
    {
        // FileShare.ReadWrite is what lets this open succeed while another writer holds the file.
        using var log = new StreamReader(new FileStream(Mvx.IoCProvider.Resolve<IAppFiles>().GetAbsoluteTxtLogPath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return log.ReadToEnd();
    }

    public Task<bool> Show(MvxViewModelRequest request)
    {
        // The cast expects a request that carries an already built view model; any other kind of
        // request throws InvalidCastException.
        var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
        Shown.Add(viewModel);
        // There is no view to raise ViewAppeared, so the presenter calls it directly.
        viewModel.ViewAppeared();
        return Task.FromResult(true);
    }

    public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(true);

    /// <summary>
    /// CallerFilePath gives this file's path at build time, and two folders up from it is the
    /// repository root.
    /// </summary>
    private static string RepoDir([CallerFilePath] string path = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));

    private sealed class AppFiles(string folder) : IAppFiles
    {
        public string GetAbsoluteSqliteDbPath() => Path.Combine(folder, "pridavex.db3");

        /// <summary>
        /// The log path ignores folder, so every Start in the process writes to the same log file.
        /// </summary>
        public string GetAbsoluteTxtLogPath() => Path.Combine(Root, "pridavex.log");
    }

    /// <summary>
    /// Fills the device and platform values BasePushService asks for with fixed text and passes
    /// ProductionEnvironment to it.
    /// </summary>
    private sealed class TestPushService(ICryptographyService cryptography, IStorageService storage, IHomeRealmDbService homeRealms, IPromptService prompt)
        : BasePushService(ProductionEnvironment, cryptography, storage, homeRealms, prompt)
    {
        protected override string Platform => "Test";
        protected override string OperatingSystemVersion => "1";
        protected override string DeviceModel => "test";
        protected override string Version => "1.0";
    }
}

/// <summary>
/// Secure storage in memory; strings are kept XML-serialised as on the phone.
/// </summary>
public sealed class MemoryStorage : IStorageService
{
    /// <summary>
    /// A concurrent dictionary, since the async members below run Store and Delete on pool threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte[]> values = new();

    public void Store(string key, byte[] value) => values[key] = value;
    /// <summary>
    /// A missing key throws KeyNotFoundException instead of returning null.
    /// </summary>
    public byte[] Retrieve(string key) => values.TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
    /// <summary>
    /// Deleting a missing key does nothing.
    /// </summary>
    public void Delete(string key) => values.TryRemove(key, out _);
    public bool Contains(string key) => values.ContainsKey(key);
    /// <summary>
    /// Strings go through XML serialisation into bytes, so RetrieveString only reads back keys
    /// holding a serialised string.
    /// </summary>
    public void Store(string key, string value) => Store(key, ObjectSerializerHelper.XmlSerializeToByte(value));
    public string RetrieveString(string key) => ObjectSerializerHelper.XmlDeserializeFromBytes<string>(Retrieve(key));
    /// <summary>
    /// Converts the stored string with Convert.ChangeType; for example, "42" read as int gives 42,
    /// and a type with no conversion from string throws.
    /// </summary>
    public T Retrieve<T>(string key) => (T)Convert.ChangeType(RetrieveString(key), typeof(T));
    public Task<bool> ContainsAsync(string key) => Task.FromResult(Contains(key));
    public Task StoreAsync(string key, byte[] value) => Task.Run(() => Store(key, value));
    public Task StoreAsync(string key, string value) => Task.Run(() => Store(key, value));
    public Task<string> RetrieveStringAsync(string key) => Task.FromResult(RetrieveString(key));
    public Task<byte[]> RetrieveAsync(string key) => Task.FromResult(Retrieve(key));
    public Task<T> RetrieveAsync<T>(string key) => Task.FromResult(Retrieve<T>(key));
    public Task DeleteAsync(string key) => Task.Run(() => Delete(key));
}

/// <summary>
/// An interface whose every call is recorded by name and answered with an empty result.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    /// <summary>
    /// The list that calls are recorded into; it is shared with the caller when one is passed in,
    /// as Start does with app.Prompts.
    /// </summary>
    private List<string> calls;

    public static T Create(List<string> calls = null)
    {
        // DispatchProxy.Create returns the interface type, and the cast through object reaches the
        // Fake<T> instance so its list can be set.
        var fake = DispatchProxy.Create<T, Fake<T>>();
        ((Fake<T>)(object)fake).calls = calls ?? new List<string>();
        return fake;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        // Locked because the proxy can be called from several threads at once.
        lock (calls)
        {
            calls.Add(method.Name);
        }

        var type = method.ReturnType;
        if (type == typeof(Task))
        {
            return Task.CompletedTask;
        }

        if (type == typeof(IDisposable))
        {
            return new CancellationTokenSource();
        }

        // For Task<T>, this builds Task.FromResult<T> by reflection with default(T); for example,
        // Task<bool> completes with false and Task<string> with null.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                .Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
        }

        // Any other value type gets its zero value, while void and reference types get null.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
