/*
 * Checks that a fresh phone opens on an empty account list, and that two accounts added through
 * the token service show after a restart in the order they were added, with no app error.
 */
using MvvmCross;
using Pridavex.Core.Services.Interfaces;

using Xunit;

namespace Pridavex.Device.Tests;

public class StartTests
{
    [Fact]
    public void Job1_the_app_starts_on_the_list_of_stored_accounts_in_stored_order()
    {
        var device = PhoneFixture.StartPhone();
        var empty = device.Execute("screen");
        Assert.Contains("RootNavigationView", empty);
        Assert.Contains("#rvMainList", empty);
        Assert.DoesNotContain("row 1", empty);

        var tokens = Mvx.IoCProvider.Resolve<ITokenService>();
        Assert.True(tokens.ScanCode("otpauth://totp/Acme:alice@example.com?secret=JBFHX9CSUMMI2IFV&issuer=Acme").Success);
        Assert.True(tokens.ScanCode("otpauth://totp/Globex:bob?secret=GEZDGNBVGY3TQOJQ&issuer=Globex").Success);

        PhoneFixture.Restart(device);
        var screen = device.Execute("screen");

        Assert.Contains("row 2", screen);
        // The first scanned account's row must come before the second's.
        Assert.True(screen.IndexOf("\"alice@example.com\"", StringComparison.Ordinal) < screen.IndexOf("\"bob\"", StringComparison.Ordinal));
        Assert.DoesNotContain("app error", screen);
    }
}
