/*
 * Checks that ITokenService.ScanCode turns an otpauth totp link into one stored token, with its
 * fields parsed or set to defaults, and refuses other links. Each test starts a fresh TestApp, so
 * GetTokens sees only what that test scanned. Push registration is asked for only when a link has
 * both reg and hr. Such a token is marked as needing registration, and its ID becomes
 * PushDataStorage.DirtyTokenId.
 */
using MvvmCross;
using Pridavex.Core.Enums;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Xunit;

namespace Pridavex.Tests;

public class OtpauthLinkTests
{
    private readonly TestApp app = TestApp.Start();

    private static ITokenService Tokens => Mvx.IoCProvider.Resolve<ITokenService>();

    [Theory]
    // Label issuer:user, issuer, period, digits, and reg with hr asking for push registration.
    [InlineData("otpauth://totp/Acme%20Corp:alice%40example.com?secret=JBFHX9CSUMMI2IFV&issuer=Acme%20Corp&period=60&digits=8&reg=r1&hr=localhost:5443",
        "alice@example.com", "Acme Corp", "acmecorp", 60, 8, "r1", "localhost:5443", AccountType.Other)]
    // Bare label and no parameters but the secret: defaults.
    [InlineData("otpauth://totp/bob?secret=JBFHX9CSUMMI2IFV", "bob", null, "icon_person", 30, 6, null, null, AccountType.Other)]
    // An issuer naming a known service gives its account type; reg without hr is no registration.
    [InlineData("otpauth://totp/GitHub:carol?secret=JBFHX9CSUMMI2IFV&issuer=GitHub&reg=r2", "carol", "GitHub", "github", 30, 6, null, null, AccountType.GitHub)]
    public void Scanned_link_is_parsed_and_stored(string link, string user, string service, string image, int period, int digits,
        string registrationId, string homeRealm, AccountType accountType)
    {
        // The expected image is the issuer in lowercase without spaces, or icon_person when there
        // is no issuer.
        var result = Tokens.ScanCode(link);

        Assert.True(result.Success);
        var token = result.Result;
        // Comparing one tuple gives a single failure that shows every field that differs.
        Assert.Equal((user, service, image, period, digits, "JBFHX9CSUMMI2IFV", registrationId, homeRealm, accountType),
            (token.UserName, token.Service, token.Image, token.Time, token.Digits, token.Key, token.RegistrationId, token.HomeRealm, token.AccountType));
        Assert.Equal(registrationId != null, token.IsNeedToRegisterForPushNotification);
        Assert.Equal(token.ID, Assert.Single(Tokens.GetTokens()).ID);
        // DirtyTokenId is read through a PushDataStorage over the same in-memory storage the app
        // writes to.
        Assert.Equal(registrationId != null ? token.ID : null, new PushDataStorage(app.Storage).DirtyTokenId);
    }

    [Fact]
    public void Links_that_are_not_totp_or_do_not_parse_are_refused()
    {
        var hotp = Tokens.ScanCode("otpauth://hotp/alice?secret=JBFHX9CSUMMI2IFV&counter=0");
        var badPeriod = Tokens.ScanCode("otpauth://totp/alice?secret=JBFHX9CSUMMI2IFV&period=soon");

        // A hotp link gets the QR format error, while a totp link with a non-numeric period gets a
        // generic parse message.
        Assert.Equal((false, Lang.Error, Lang.QRCodeFormatError), (hotp.Success, hotp.FailResult.Title, hotp.FailResult.Message));
        Assert.Equal((false, Lang.Error, "Unable to parse token."), (badPeriod.Success, badPeriod.FailResult.Title, badPeriod.FailResult.Message));
        // Neither refused link leaves a token behind.
        Assert.Empty(Tokens.GetTokens());
    }
}
