/*
 * Checks that a sign-in request handed to the push service again is shown only when its details
 * are new to the service's history, or newer than what was seen. A device registered for one
 * account on a local server gets three requests: the first, one with the same time, and one a
 * second later. After each is processed, the test counts the login screens shown. Clearing the
 * hash history lets the first request show again.
 */
using MvvmCross;
using Pridavex.AuthServer;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.ViewModels;
using Xunit;

namespace Pridavex.Tests;

public class PushDedupeTests
{
    [Fact]
    public async Task Request_with_already_seen_details_is_shown_again_only_when_it_is_newer()
    {
        var app = TestApp.Start();
        await using var server = await TestApp.StartServerAsync();
        var account = server.State.CreateAccount("erin", "Acme");
        var token = Mvx.IoCProvider.Resolve<ITokenService>().ScanCode(account.Link).Result;
        var push = Mvx.IoCProvider.Resolve<IPushService>();
        var info = await push.GetGcmRegistrationInfoAsync(token);
        Assert.True((await push.RegisterDevice(token, info.Result)).Success);

        // Requests of one account from one place differ only in id and time.
        var first = Assert.Single(server.State.Requests);
        // This has the same account and time as first, so only its auth ID differs.
        var sameTime = server.State.CreateRequest(account.AccountHash, first.CreatedAt);
        var later = server.State.CreateRequest(account.AccountHash, first.CreatedAt.AddSeconds(1));

        // As the backup channel does: without looking for a newer pending request first.
        async Task<int> ShownAfter(SignInRequestRecord request)
        {
            await push.ProcessConfirmationRequest(new Auth(request.AuthId, server.HomeRealm), null, false);
            return app.Shown.OfType<LoginAccountViewModel>().Count();
        }

        Assert.Equal(1, await ShownAfter(first));
        Assert.Equal(1, await ShownAfter(first));
        Assert.Equal(1, await ShownAfter(sameTime));
        Assert.Equal(2, await ShownAfter(later));
        // Once the later request has been seen, the first is older and is not shown again.
        Assert.Equal(2, await ShownAfter(first));

        push.ClearPushHashcodeHistory();
        Assert.Equal(3, await ShownAfter(first));
    }
}
