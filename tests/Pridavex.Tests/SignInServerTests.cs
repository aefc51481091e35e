/*
 * Runs the sign-in flow end to end against a local AuthServerHost: scanning an account link,
 * registering the device for push, receiving requests, and answering them from the login screen or
 * a notification. Field initialisers give each test a fresh TestApp and PromptStub.
 * InitializeAsync then starts the server and stores the Firebase token that registration sends,
 * and DisposeAsync stops the server. RegisterAsync and ShowAsync chain these steps. Assertions
 * read both sides: PushDataStorage, the home realm database, shown view models and alerts on the
 * app, and the recorded State on the server.
 */
using System.Reflection;
using System.Security.Cryptography;
using MvvmCross;
using MvvmCross.Commands;
using Pridavex.AuthServer;
using Pridavex.Core.Entity;
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Core.ViewModels;
using Xunit;

namespace Pridavex.Tests;

public class SignInServerTests : IAsyncLifetime
{
    private const string FirebaseToken = "firebase-token-1";
    private readonly TestApp app = TestApp.Start();
    /// <summary>
    /// This registers after TestApp.Start, because field initialisers run in declaration order, so
    /// later resolutions of IPromptService get this stub.
    /// </summary>
    private readonly PromptStub prompt = PromptStub.Register();
    private AuthServerHost server;

    private static IPushService Push => Mvx.IoCProvider.Resolve<IPushService>();
    private static IHomeRealmDbService Realms => Mvx.IoCProvider.Resolve<IHomeRealmDbService>();
    /// <summary>
    /// Each read builds a new PushDataStorage over the app's in-memory storage.
    /// </summary>
    private PushDataStorage Data => new(app.Storage);

    public async Task InitializeAsync()
    {
        server = await TestApp.StartServerAsync();
        // As the platform's messaging service does when Firebase hands out a token.
        Data.SzToken = FirebaseToken;
    }

    public async Task DisposeAsync() => await server.DisposeAsync();

    /// <summary>
    /// The returned account's hash is what later requests are created for, so they reach this
    /// device.
    /// </summary>
    private async Task<(Token Token, AccountRecord Account)> RegisterAsync()
    {
        var account = server.State.CreateAccount("erin", "Acme");
        var token = Mvx.IoCProvider.Resolve<ITokenService>().ScanCode(account.Link).Result;
        var info = await Push.GetGcmRegistrationInfoAsync(token);
        Assert.True((await Push.RegisterDevice(token, info.Result)).Success);
        return (token, account);
    }

    /// <summary>
    /// As a push or the backup channel hands a request over: fetched, decrypted and shown.
    /// </summary>
    private async Task<LoginAccountViewModel> ShowAsync(SignInRequestRecord request)
    {
        await Push.ProcessConfirmationRequest(new Auth(request.AuthId, server.HomeRealm), null, false);
        return app.Shown.OfType<LoginAccountViewModel>().Last();
    }

    /// <summary>
    /// The cast to MvxAsyncCommand lets the test await all of the tap's work.
    /// </summary>
    private static Task Tap(LoginAccountButtonViewModel button) => ((MvxAsyncCommand)button.TapCommand).ExecuteAsync();

    /// <summary>
    /// Assert.Single fails when the request has no answer, or more than one.
    /// </summary>
    private AnswerRecord AnswerTo(SignInRequestRecord request) => Assert.Single(server.State.Answers, a => a.AuthId == request.AuthId);

    [Fact]
    public async Task Registration_keeps_realm_and_keys_on_both_sides_and_a_wrong_or_used_code_is_expired()
    {
        var account = server.State.CreateAccount("erin", "Acme");
        var token = Mvx.IoCProvider.Resolve<ITokenService>().ScanCode(account.Link).Result;
        var info = await Push.GetGcmRegistrationInfoAsync(token);
        var registered = await Push.RegisterDevice(token, info.Result);

        var hash = account.AccountHash;
        Assert.Equal((true, hash), (registered.Success, registered.Result));
        // Registration keeps the account hash, and the server's service key stored under that
        // hash.
        Assert.Equal((hash, server.State.ServiceKey), (Data.AccountHashString, Data.GetServiceKey(hash)));
        var realm = Assert.Single(Realms.GetItems<HomeRealm>());
        // The realm row is keyed by the token ID and links it to the server's realm and account
        // hash.
        Assert.Equal((token.ID, server.HomeRealm, hash), (realm.key, realm.homeRealm, realm.accountId));
        Assert.True(account.Registered);
        Assert.Equal((FirebaseToken, Data.PushTagString, Data.GetPublicKey(hash)), (account.FirebaseToken, account.PushToken, account.DevicePublicKey));
        // The stored private key must pair with the public key the server received, at 2048 bits.
        using (var deviceKey = RSA.Create())
        {
            deviceKey.ImportPkcs8PrivateKey(Convert.FromBase64String(Data.GetPrivateKey(hash)), out _);
            Assert.Equal(account.DevicePublicKey, Convert.ToBase64String(deviceKey.ExportSubjectPublicKeyInfo()));
            Assert.Equal(2048, deviceKey.KeySize);
        }

        // The posted registration is not written to the log.
        Assert.DoesNotContain(Data.PushTagString, TestApp.ReadLog());

        // The key is kept so the test can show that the refused attempts leave the server's device
        // key unchanged.
        var serverKey = account.DevicePublicKey;
        var used = await Push.RegisterDevice(token, info.Result);
        // Replacing "reg=" with "reg=0" puts a 0 before the registration ID, so the server does
        // not know it.
        var otherLink = server.State.CreateAccount("finn", "Acme").Link.Replace("reg=", "reg=0");
        var wrong = await Push.GetGcmRegistrationInfoAsync(Mvx.IoCProvider.Resolve<ITokenService>().ScanCode(otherLink).Result);

        Assert.Equal((false, Lang.QRCodeExpired), (used.Success, used.FailResult));
        Assert.Equal((false, Lang.QRCodeExpired), (wrong.Success, wrong.FailResult));
        Assert.Equal(serverKey, server.State.FindAccount(hash).DevicePublicKey);
        // The failed attempts add no home realm row.
        Assert.Single(Realms.GetItems<HomeRealm>());
        Assert.Equal(1, Realms.Count<HomeRealm>());
    }

    [Fact]
    public async Task A_push_for_an_account_whose_realm_is_not_stored_still_opens_the_login_screen()
    {
        var (token, account) = await RegisterAsync();
        // Only the home realm row is removed before the request arrives.
        Realms.Delete(token.ID);
        var request = server.State.CreateRequest(account.AccountHash);

        // Called without the null and false that ShowAsync passes.
        await Push.ProcessConfirmationRequest(new Auth(request.AuthId, server.HomeRealm));

        Assert.Equal(request.AuthId, Assert.Single(app.Shown.OfType<LoginAccountViewModel>()).Parameter.RequestorAuth.Auth.AuthId);
    }

    [Fact]
    public async Task Backup_channel_finds_the_pending_request_and_its_details_decrypt_to_what_the_server_made()
    {
        var (_, account) = await RegisterAsync();
        var request = server.State.CreateRequest(account.AccountHash);

        // No push is processed here, so the backup channel check must find the pending request on
        // the server by itself.
        await Push.CheckPendingConfirmationsFromBackupChannelAsync();

        var login = Assert.Single(app.Shown.OfType<LoginAccountViewModel>());
        var (auth, info) = (login.Parameter.RequestorAuth.Auth, login.Parameter.RequestorAuth.RequestorInfoModel);
        Assert.Equal((request.AuthId, server.HomeRealm), (auth.AuthId, auth.HomeRealm));
        var made = request.Info;
        // Each decrypted field is compared with what the server put into the request.
        Assert.Equal((made.AccountHash, made.CompanyName, made.UserName, made.Location.Ip, made.Location.FriendlyLocation, made.UnixTime, made.IconUrl),
            (info.AccontHash, info.CompanyName, info.UserName, info.Location.Ip, info.Location.FriendlyLocation, info.UnixTime, info.IconUrl));
        Assert.Equal(("Acme", "erin", false), (login.CompanyName, login.UserInfoViewModel.Title, login.IsTimeExpired));
        // Showing the screen does not answer the request.
        Assert.Null(server.State.FindRequest(request.AuthId).Answer);
    }

    [Fact]
    public async Task Allow_on_the_login_screen_arrives_verified_and_a_second_answer_is_refused()
    {
        var (token, account) = await RegisterAsync();
        var request = server.State.CreateRequest(account.AccountHash);
        var login = await ShowAsync(request);

        await Tap(login.AllowButtonViewModel);

        var answer = AnswerTo(request);
        // Allowed is text, IsAllowed is its bool, and Reason is the kind of answer.
        Assert.Equal(("True", true, AuthAnswer.Allow), (answer.Allowed, answer.IsAllowed, answer.Reason));
        Assert.False(Mvx.IoCProvider.Resolve<ISoftTokenDbService>().Get<SoftToken>(token.ID).IsDirty);
        Assert.Equal(string.Empty, Data.DirtyTokenId);
        Assert.Empty(prompt.Alerts);

        // The server answers 404 to an answered request (after the client's retries).
        await Tap(login.AllowButtonViewModel);

        // The refused second answer shows exactly one alert and records the auth ID as forbidden,
        // while the server keeps its first answer object.
        Assert.Equal([Lang.AlreadyActivatedSerial], prompt.Alerts);
        Assert.Contains(request.AuthId, Realms.GetItems<DbForbiddenAuthorizations>().Select(f => f.ForbiddenAuthId));
        Assert.Same(answer, AnswerTo(request));
    }

    [Fact]
    public async Task Deny_reasons_arrive_verified_from_the_login_screen_and_from_a_notification_answer()
    {
        var (_, account) = await RegisterAsync();
        var fromScreen = server.State.CreateRequest(account.AccountHash);
        var login = await ShowAsync(fromScreen);

        // The deny button opens an action sheet, and PromptStub picks this option, which the
        // server receives as Fraud.
        prompt.Choice = Lang.LoginRequestWrongPerson;
        await Tap(login.DenyButtonViewModel);

        // The notification's decline action: answered without a screen.
        var fromNotification = server.State.CreateRequest(account.AccountHash, fromScreen.CreatedAt.AddSeconds(1));
        // An answer passed in is sent without a screen. This request is a second later because a
        // request with seen details and the same time is not shown again.
        await Push.ProcessConfirmationRequest(new Auth(fromNotification.AuthId, server.HomeRealm), new AuthAnswer(AuthAnswer.Answer.Deny));

        Assert.Equal(("False", false, AuthAnswer.Fraud), (AnswerTo(fromScreen).Allowed, AnswerTo(fromScreen).IsAllowed, AnswerTo(fromScreen).Reason));
        Assert.Equal(("False", false, AuthAnswer.Deny), (AnswerTo(fromNotification).Allowed, AnswerTo(fromNotification).IsAllowed, AnswerTo(fromNotification).Reason));
        Assert.Single(app.Shown.OfType<LoginAccountViewModel>());
        Assert.Empty(prompt.Alerts);
    }

    [Fact]
    public async Task Login_screen_shows_a_request_as_expired_when_it_arrives_late_or_runs_out_while_open()
    {
        var (_, account) = await RegisterAsync();
        var now = DateTimeOffset.UtcNow;
        // Created ten minutes ago, so its screen opens already expired.
        var late = server.State.CreateRequest(account.AccountHash, now.AddMinutes(-10));
        // Two seconds from the end of its lifetime, so its screen opens live and must expire while
        // open.
        var closeToExpiry = server.State.CreateRequest(account.AccountHash, now - SignInRequestRecord.Lifetime + TimeSpan.FromSeconds(2));

        var lateLogin = await ShowAsync(late);
        var openLogin = await ShowAsync(closeToExpiry);

        Assert.Equal((late.AuthId, true), (lateLogin.Parameter.RequestorAuth.Auth.AuthId, lateLogin.IsTimeExpired));
        Assert.Equal((closeToExpiry.AuthId, false), (openLogin.Parameter.RequestorAuth.Auth.AuthId, openLogin.IsTimeExpired));
        // Polls at most 60 times at 100 ms, about six seconds, for the screen's own timer to mark
        // it expired.
        for (var i = 0; i < 60 && !openLogin.IsTimeExpired; i++)
        {
            await Task.Delay(100);
        }

        Assert.True(openLogin.IsTimeExpired);
        // Expiring on the screen sends no answer to the server.
        Assert.All([late, closeToExpiry], r => Assert.Null(server.State.FindRequest(r.AuthId).Answer));
    }

    /// <summary>
    /// Prompts the view models get: alert messages are kept, and an action sheet answers with the
    /// option whose text is <see cref="Choice"/> (else its cancel option).
    /// </summary>
    public class PromptStub : DispatchProxy
    {
        public List<string> Alerts { get; } = new();

        public string Choice { get; set; }

        /// <summary>
        /// DispatchProxy.Create makes an IPromptService whose calls reach Invoke; the cast through
        /// object gives back this stub so tests can read Alerts and set Choice.
        /// </summary>
        public static PromptStub Register()
        {
            var proxy = Create<IPromptService, PromptStub>();
            Mvx.IoCProvider.RegisterSingleton(proxy);
            return (PromptStub)(object)proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Only the first argument is inspected. An alert is recorded and still gets the
            // default return below.
            switch (args.FirstOrDefault())
            {
                case AlertConfig alert:
                    Alerts.Add(alert.Message);
                    break;
                case ActionSheetConfig sheet:
                    // When no option's text equals Choice, the sheet's Cancel option is returned.
                    return Task.FromResult(sheet.Options.FirstOrDefault(o => o.Text == Choice) ?? sheet.Cancel);
            }

            // Other calls get a completed Task, false for Task<bool>, a CancellationTokenSource
            // where an IDisposable is expected, and null otherwise.
            var type = method.ReturnType;
            return type == typeof(Task) ? Task.CompletedTask
                : type == typeof(Task<bool>) ? Task.FromResult(false)
                : type == typeof(IDisposable) ? new CancellationTokenSource()
                : null;
        }
    }
}
