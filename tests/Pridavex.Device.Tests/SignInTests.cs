/*
 * Device tests of signing in against a local sign-in server. The phone registers an account by
 * scanning its link and approving the activation request; after that, requests the server creates
 * reach the phone as push commands and are answered on the Login screen or from notifications. The
 * helpers chain as Register, then Push or Notified, then Answer and WaitForAnswer, and each polls
 * the screen or the server's recorded answers instead of sleeping a fixed time. Two tests run the
 * device as a separate process through DeviceRun because the location and the loggers are set up
 * once per process.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Android.StandIn;
using MvvmCross;
using Pridavex.AuthServer;
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Xunit;

namespace Pridavex.Device.Tests;

public class SignInTests
{
    [Fact]
    public async Task Job8_the_login_screen_allows_denies_and_shows_an_expired_request()
    {
        await using var server = PhoneFixture.StartServer();
        var (device, account) = RegisteredPhone(server);

        var allowed = Answer(server, device, Push(server, device, account), "tap Allow");
        // Allow records Allowed "True" with reason "true"; Deny followed by a second choice
        // records "deny" or "fraud", depending on that choice.
        Assert.Equal(("True", "true"), (allowed.Allowed, allowed.Reason));
        var ignored = Answer(server, device, Push(server, device, account), "tap Deny", "tap Ignore this request");
        Assert.Equal(("False", "deny"), (ignored.Allowed, ignored.Reason));
        var wrongPerson = Answer(server, device, Push(server, device, account), "tap Deny", "tap This was not me");
        Assert.Equal(("False", "fraud"), (wrongPerson.Allowed, wrongPerson.Reason));

        // A request made four minutes ago. The running app skips a request older than one it has
        // shown already, so a freshly started app opens it.
        PhoneFixture.Restart(device);
        // The request is dated four minutes back, so the app must show it as expired instead of
        // offering Allow.
        var expired = server.State.CreateRequest(account.AccountHash, DateTimeOffset.UtcNow.AddMinutes(-4));
        device.Execute($"push {expired.PushContent}");
        var screen = PhoneFixture.WaitForScreen(device, "This sign-in request has expired.");
        // The screen dump begins with the name of the view in front, so StartsWith checks which
        // screen is shown.
        Assert.StartsWith("LoginAccountView", screen);
        Assert.Contains("This sign-in request has expired.", screen);
        Assert.DoesNotContain("\"Allow\"", screen);
    }

    [Fact]
    public void Job8_an_action_sheet_closes_when_its_caller_cancels()
    {
        var device = PhoneFixture.StartPhone();
        var config = new ActionSheetConfig();
        config.Add(new ActionSheetOption("Ignore this request"));
        config.SetCancel(new ActionSheetOption("Cancel"));
        using var canceled = new CancellationTokenSource();
        // The sheet is shown on the main thread, and the returned task is kept so its state can be
        // checked after cancelling.
        var sheet = Phone.RunOnMainThread(() => Mvx.IoCProvider.Resolve<IPromptService>().ShowActionSheetAsync(config, canceled.Token));
        Assert.Contains("\"Ignore this request\"", device.Execute("screen"));

        canceled.Cancel();

        // Cancelling the token must both cancel the task and take the sheet off the screen.
        Assert.True(sheet.IsCanceled);
        Assert.DoesNotContain("\"Ignore this request\"", device.Execute("screen"));
    }

    [Fact]
    public async Task Job9_a_push_opens_the_login_screen_in_front_and_a_notification_in_the_background()
    {
        await using var server = PhoneFixture.StartServer();
        var (device, account) = RegisteredPhone(server);

        var inFront = Push(server, device, account);
        Assert.StartsWith("LoginAccountView", device.Execute("screen"));
        Answer(server, device, inFront, "tap Allow");

        device.Execute("background");
        // With the app in the background a push becomes notification 1 with Deny and Approve
        // buttons instead of opening the Login screen.
        var approved = Notified(server, device, account);
        device.Execute("notification 1 Approve");
        Assert.Equal("true", WaitForAnswer(server, approved).Reason);
        var denied = Notified(server, device, account);
        device.Execute("notification 1 Deny");
        Assert.Equal("deny", WaitForAnswer(server, denied).Reason);
        // Answering from a notification button leaves the app in the background.
        Assert.Contains("RootNavigationView (in the background)", device.Execute("screen"));

        var opened = Notified(server, device, account);
        // Opening the notification, instead of pressing one of its buttons, brings the Login
        // screen forward, where the request is answered as usual.
        device.Execute("notification 1 open");
        Assert.StartsWith("LoginAccountView", PhoneFixture.WaitForScreen(device, "\"Allow\""));
        Assert.Equal("true", Answer(server, device, opened, "tap Allow").Reason);
    }

    [Fact]
    public async Task Job9_notifications_of_two_realms_each_answer_their_own_request()
    {
        await using var server = PhoneFixture.StartServer();
        await using var other = PhoneFixture.StartServer();
        var (device, account) = RegisteredPhone(server);
        // A second account from a second server, so the phone holds accounts of two realms.
        var otherAccount = Register(other, device, "bob", "Globex");

        device.Execute("background");
        var first = server.State.CreateRequest(account.AccountHash);
        device.Execute($"push {first.PushContent} Sign in to Acme?");
        // Waits for the first notification so the two arrive in a known order.
        PhoneFixture.WaitForScreen(device, "notification 1");
        var second = other.State.CreateRequest(otherAccount.AccountHash);
        device.Execute($"push {second.PushContent} Sign in to Globex?");
        Assert.Contains("notification 1 \"\" \"Sign in to Acme?\"", PhoneFixture.WaitForScreen(device, "notification 2"));

        device.Execute("notification 1 Approve");
        Assert.Equal("true", WaitForAnswer(server, first).Reason);
        // Approving the first notification removes it, so the second moves up to number 1, and its
        // server must have no answer for it yet.
        Assert.Contains("notification 1 \"\" \"Sign in to Globex?\"", device.Execute("screen"));
        Assert.DoesNotContain(other.State.Answers, a => a.AuthId == second.AuthId);
    }

    [Fact]
    public async Task Job10_pull_to_refresh_and_coming_back_to_the_foreground_find_a_pending_request()
    {
        await using var server = PhoneFixture.StartServer();
        var (device, account) = RegisteredPhone(server);

        // The request is created without a push, so only the refresh can make the app find it.
        var refreshed = server.State.CreateRequest(account.AccountHash);
        device.Execute("refresh");
        Assert.StartsWith("LoginAccountView", PhoneFixture.WaitForScreen(device, "\"Allow\""));
        Answer(server, device, refreshed, "tap Allow");

        device.Execute("background");
        // Also created with no push while the app is in the background; coming back to the
        // foreground must fetch it.
        var resumed = server.State.CreateRequest(account.AccountHash);
        device.Execute("foreground");
        Assert.StartsWith("LoginAccountView", PhoneFixture.WaitForScreen(device, "\"Allow\""));
        Answer(server, device, resumed, "tap Allow");
    }

    [Fact]
    public async Task Job11_the_firebase_token_and_the_location_reach_the_server()
    {
        await using var server = PhoneFixture.StartServer();
        var account = server.State.CreateAccount("alice", "Acme");

        // The app reads the location once per process, so the phone runs as a process of its own.
        using var phone = new DeviceRun("--firebase-token", "token-of-the-run", "--location", "48.85,2.35");
        phone.Send("tap #button_add_account");
        phone.Send($"scan {account.Link}");
        var activation = PhoneFixture.WaitFor(() => server.State.Requests.FirstOrDefault(r => r.AccountHash == account.AccountHash));
        // Same half-second pause as in Register before the activation push is delivered.
        Thread.Sleep(500);
        phone.Send($"push {activation.PushContent}");
        phone.WaitForScreen("\"Allow\"");
        phone.Send("tap Allow");
        WaitForAnswer(server, activation);

        // The registration must carry the token and coordinates, and a later answer must carry
        // them again.
        Assert.Equal("token-of-the-run", account.FirebaseToken);
        Assert.Equal((48.85, 2.35), Coordinates(account.Registration));
        var request = server.State.CreateRequest(account.AccountHash);
        phone.Send($"push {request.PushContent}");
        phone.WaitForScreen("\"Allow\"");
        phone.Send("tap Allow");
        var answer = WaitForAnswer(server, request).Payload;
        Assert.Equal("token-of-the-run", answer.NativePushDeviceId);
        Assert.Equal((48.85, 2.35), Coordinates(answer));
    }

    [Fact]
    public void Job12_qa_settings_generate_tokens_adds_rows_that_the_list_does_not_show()
    {
        var device = PhoneFixture.StartPhone();
        var rows = Mvx.IoCProvider.Resolve<ISoftTokenDbService>();

        device.Execute("menu Settings");
        PhoneFixture.WaitForScreen(device, "Generate tokens");
        device.Execute("tap Generate tokens");
        // Generate tokens writes 20 rows to the database.
        Assert.Equal(20, rows.GetItems<SoftToken>().Count);

        // The rows have no secure-storage data, so the token list leaves them out.
        device.Execute("back");
        // Waits for the list to show, then checks it has no rows.
        Assert.DoesNotContain("row 1", PhoneFixture.WaitForScreen(device, "#rvMainList"));
        Assert.Empty(Mvx.IoCProvider.Resolve<ITokenService>().GetTokens());
    }

    [Fact]
    public void Job13_a_run_of_the_device_fills_the_text_log_in_the_data_folder()
    {
        // The loggers are made once per process, so the phone runs as a process of its own.
        string dataFolder;
        using (var phone = new DeviceRun())
        {
            dataFolder = phone.DataFolder;
            phone.Send("tap #button_add_account");
            phone.Send("back");
            phone.WaitForScreen("#rvMainList");
        }

        var log = File.ReadAllLines(Path.Combine(dataFolder, "files", "pridavex.log"));
        // Takes the third bracketed field of each line, the logger name after time and level; a
        // line without that prefix yields an empty string, which the next assert rejects.
        var classes = log.Select(l => Regex.Match(l, @"^\[[^\]]+\] \[\w+\] \[([\w.]+)\]").Groups[1].Value).Distinct().ToList();
        Assert.DoesNotContain(string.Empty, classes);
        // At least three distinct logger names show that several classes wrote during this short
        // run.
        Assert.True(classes.Count >= 3, string.Join(", ", classes));
    }

    /// <summary>
    /// A phone whose device is registered for a new server account: "+", the account's link, and
    /// the activation request approved on the Login screen.
    /// </summary>
    private static (Device, AccountRecord) RegisteredPhone(AuthServerHost server)
    {
        var device = PhoneFixture.StartPhone();
        return (device, Register(server, device, "alice", "Acme"));
    }

    /// <summary>
    /// A new server account added on the phone by its link, with its activation request approved.
    /// </summary>
    private static AccountRecord Register(AuthServerHost server, Device device, string user, string issuer)
    {
        var account = server.State.CreateAccount(user, issuer);
        device.Execute("tap #button_add_account");
        device.Execute($"scan {account.Link}");
        // The server creates the activation request after the scan; WaitFor polls for up to 15 s
        // and gives null if none appears.
        var activation = PhoneFixture.WaitFor(() => server.State.Requests.FirstOrDefault(r => r.AccountHash == account.AccountHash));

        // Firebase hands the message over a moment after the server sends it.
        Thread.Sleep(500);
        device.Execute($"push {activation.PushContent}");
        // Answering only starts once the Login screen shows Allow.
        PhoneFixture.WaitForScreen(device, "\"Allow\"");
        Answer(server, device, activation, "tap Allow");
        return account;
    }

    /// <summary>
    /// A new sign-in request pushed to the app in front; returns once the Login screen shows it.
    /// </summary>
    private static SignInRequestRecord Push(AuthServerHost server, Device device, AccountRecord account)
    {
        var request = server.State.CreateRequest(account.AccountHash);
        device.Execute($"push {request.PushContent}");
        PhoneFixture.WaitForScreen(device, "\"Allow\"");
        return request;
    }

    /// <summary>
    /// A new sign-in request pushed to the app in the background; returns once its notification shows.
    /// </summary>
    private static SignInRequestRecord Notified(AuthServerHost server, Device device, AccountRecord account)
    {
        var request = server.State.CreateRequest(account.AccountHash);
        device.Execute($"push {request.PushContent} Sign in to Acme?");
        // Expects the notification to be number 1, so callers must answer each one before sending
        // the next.
        Assert.Contains("notification 1 \"\" \"Sign in to Acme?\" [Deny] [Approve]", PhoneFixture.WaitForScreen(device, "notification 1"));
        return request;
    }

    /// <summary>
    /// Carries out the commands on the Login screen and returns the server's record of the answer
    /// once the app is back on the list.
    /// </summary>
    private static AnswerRecord Answer(AuthServerHost server, Device device, SignInRequestRecord request, params string[] commands)
    {
        foreach (var command in commands)
            Assert.Equal("done", device.Execute(command));

        var answer = WaitForAnswer(server, request);
        // Waits for the list, so the next step starts from the main screen.
        PhoneFixture.WaitForScreen(device, "#rvMainList");
        return answer;
    }

    private static AnswerRecord WaitForAnswer(AuthServerHost server, SignInRequestRecord request)
    {
        var answer = PhoneFixture.WaitFor(() => server.State.Answers.FirstOrDefault(a => a.AuthId == request.AuthId));
        // Fails the test if no answer came within the 15 s that WaitFor allows.
        Assert.NotNull(answer);
        return answer;
    }

    /// <summary>
    /// Parses with the invariant culture so "48.85" reads as 48.85 whatever the machine's locale.
    /// </summary>
    private static (double, double) Coordinates(AuthServer.Models.AuthRegistrationRequest body)
        => (double.Parse(body.Latitude, CultureInfo.InvariantCulture), double.Parse(body.Longitude, CultureInfo.InvariantCulture));

    /// <summary>
    /// The device program in a process of its own on a new data folder, as a person starts it;
    /// it runs with this test's runtime settings, which hold every library it needs.
    /// </summary>
    private sealed class DeviceRun : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new();

        public DeviceRun(params string[] options)
        {
            DataFolder = Directory.CreateTempSubdirectory("pridavex-phone").FullName;
            // Drops the extension from the test assembly path so the runtimeconfig and deps files
            // beside it can be named.
            var tests = Path.ChangeExtension(typeof(SignInTests).Assembly.Location, null);
            // Runs the device assembly with dotnet exec under this test's runtime settings, with
            // its own data folder plus any extra options; input and output are redirected so
            // commands can be sent and screens read.
            process = Process.Start(new ProcessStartInfo("dotnet", ["exec", "--runtimeconfig", tests + ".runtimeconfig.json",
                "--depsfile", tests + ".deps.json", typeof(Device).Assembly.Location, "--data", DataFolder, .. options])
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Output lines arrive on another thread, so every append and read locks the buffer.
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        public string DataFolder { get; }

        public void Send(string command) => process.StandardInput.WriteLine(command);

        public void WaitForScreen(string text)
        {
            int from;
            // Notes the current end of the buffer so only output after this call is searched and
            // an older screen cannot satisfy the wait.
            lock (output) from = output.Length;
            // Up to 75 rounds of asking for the screen and waiting 200 ms, about 15 s.
            for (var i = 0; i < 75; i++)
            {
                Send("screen");
                Thread.Sleep(200);
                lock (output)
                {
                    if (output.ToString(from, output.Length - from).Contains(text))
                        return;
                }
            }

            // On timeout the whole output goes into the failure message.
            lock (output) Assert.Fail($"the phone did not show {text}:{Environment.NewLine}{output}");
        }

        public void Dispose()
        {
            // Asks the program to quit and waits up to 30 s, then kills it if it is still running.
            Send("quit");
            if (!process.WaitForExit(30_000))
                process.Kill();
            process.Dispose();
        }
    }
}
