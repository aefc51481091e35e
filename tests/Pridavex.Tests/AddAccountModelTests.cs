/*
 * Tests of saving an account from a user name, key and account type through AddAccountModel,
 * checking the returned message and what the token service then holds. Each test class instance
 * starts a fresh app with TestApp.Start; the activation test also starts a server and points the
 * activation address at it.
 */
using MvvmCross;
using Pridavex.Core.Enums;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.ViewModels.AddAccount;
using Xunit;

namespace Pridavex.Tests;

public class AddAccountModelTests
{
    private readonly TestApp app = TestApp.Start();

    private static AddAccountModel Model => Mvx.IoCProvider.IoCConstruct<AddAccountModel>();

    private static ITokenService Tokens => Mvx.IoCProvider.Resolve<ITokenService>();

    [Fact]
    public async Task Base32_key_in_any_case_and_spacing_is_saved_as_a_six_digit_account()
    {
        var result = await Model.SaveAccountAsync("dave", "jbsw y3dp ehpk 3pxp", AccountType.GitHub);

        Assert.True(result.Success);
        var token = Assert.Single(Tokens.GetTokens());
        // The key is stored as typed, with its lower case and spaces kept, and the service name
        // comes from the account type.
        Assert.Equal(("dave", "GitHub", "jbsw y3dp ehpk 3pxp", 6, AccountType.GitHub),
            (token.UserName, token.Service, token.Key, token.Digits, token.AccountType));
    }

    [Theory]
    [InlineData("JBSWY3DPEHPK3PX1", "Unknown character '1'.")]
    [InlineData("JBSWY3DP=EHPK3PXP", "Character 'E' found after padding .")]
    public async Task Key_that_is_not_base32_is_refused(string key, string message)
    {
        var result = await Model.SaveAccountAsync("dave", key, AccountType.Other);

        Assert.Equal((false, message), (result.Success, result.FailResult.Message));
        Assert.Empty(Tokens.GetTokens());
    }

    [Fact]
    public async Task Soft_token_activation_value_is_decoded_into_an_eight_digit_account()
    {
        await using var server = await TestApp.StartServerAsync();
        var softToken = server.State.ProvisionSoftToken();
        TokenValidationService.SoftTokenServiceAddress = server.HomeRealm;

        // A wrong activation value, with a digit appended, is tried first and must save nothing,
        // so the single token checked below comes only from the right value.
        var wrongPin = await Model.SaveAccountAsync(softToken.Serial, softToken.Pin + "0", AccountType.AuthAnvilSoftToken);
        var result = await Model.SaveAccountAsync(softToken.Serial, softToken.Pin, AccountType.AuthAnvilSoftToken);

        Assert.Equal((false, Lang.CheckEnteredInformation), (wrongPin.Success, wrongPin.FailResult.Message));
        Assert.Equal((true, Lang.TokenActivated), (result.Success, result.Result.Message));
        var token = Assert.Single(Tokens.GetTokens());
        Assert.Equal((softToken.Serial, softToken.Seed, 8, AccountType.AuthAnvilSoftToken),
            (token.UserName, token.Key, token.Digits, token.AccountType));
        // The activation value must not appear anywhere in the app's log.
        Assert.DoesNotContain(softToken.Pin, TestApp.ReadLog());
    }
}
