/*
 * Three device tests drive an emulated phone through text commands (tap, scan, type, push, back,
 * screen) against an auth server started for each test. They check the screen text, the server's
 * recorded state and the token stores resolved from the process-wide IoC provider. Each test
 * creates the server and its first data before starting the phone. The server is disposed by await
 * using when the test ends. Two helpers walk the add-account form and activate a soft token. Local
 * Base32, HOTP and TOTP code recomputes the expected one-time passwords, so displayed codes are
 * checked against an independent calculation.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MvvmCross;
using Pridavex.AuthServer;
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Services.Interfaces;
using Xunit;

namespace Pridavex.Device.Tests;

public class AddAndShowTests
{
    /// <summary>
    /// Tests 2 and 4 scan this link, and test 4 recomputes its codes from the same secret, so the
    /// link and that secret must stay in step.
    /// </summary>
    private const string BobLink = "otpauth://totp/Globex:bob?secret=JBFHX9CSUMMI2IFV&issuer=Globex";

    [Fact]
    public async Task Job2_scanning_links_adds_accounts_and_a_server_link_registers_and_is_approved()
    {
        // With await using, the server is disposed when the test method ends, including when an
        // assertion fails.
        await using var server = PhoneFixture.StartServer();
        var account = server.State.CreateAccount("alice", "Acme");
        var device = PhoneFixture.StartPhone();

        // A link that is not an otpauth or server link must raise the unsupported-format dialog,
        // which has to be dismissed before the next scan.
        device.Execute("tap #button_add_account");
        device.Execute("scan https://example.com/not-a-token");
        Assert.Contains("The QR code format is not supported.", PhoneFixture.WaitForScreen(device, "OK"));
        device.Execute("tap OK");
        Assert.Equal("scanned", device.Execute($"scan {BobLink}"));
        Assert.Contains("#tvUserName \"bob\"", PhoneFixture.WaitForScreen(device, "\"bob\""));

        device.Execute("tap #button_add_account");
        device.Execute($"scan {account.Link}");
        // The server records an activation request for the account once the phone registers, and
        // its AuthId and PushContent drive the approval steps below.
        var activation = PhoneFixture.WaitFor(() => server.State.Requests.FirstOrDefault(r => r.AccountHash == account.AccountHash && r.IsActivation));
        // Registration must have stored the phone's public key and push token on the server's
        // account.
        Assert.NotEmpty(account.DevicePublicKey);
        Assert.Equal("firebase-token-of-this-phone", account.FirebaseToken);

        // Firebase hands the message over a moment after the server sends it.
        Thread.Sleep(500);
        // This hands the server's message to the phone as if Firebase delivered it.
        device.Execute($"push {activation.PushContent}");
        PhoneFixture.WaitForScreen(device, "Allow");
        device.Execute("tap Allow");

        // The ?. turns a missing answer into null, and Assert.True on a null bool? fails instead
        // of throwing.
        Assert.True(PhoneFixture.WaitFor(() => server.State.Answers.FirstOrDefault(a => a.AuthId == activation.AuthId))?.IsAllowed);
        var screen = PhoneFixture.WaitForScreen(device, "#rvMainList");
        Assert.Contains("#tvUserName \"alice\"", screen);
        // The token is looked up through the phone's own services to check what was saved, not
        // only what is shown.
        var alice = Mvx.IoCProvider.Resolve<ITokenService>().GetTokens().Single(t => t.UserName == "alice");
        var stored = Mvx.IoCProvider.Resolve<ISoftTokenDbService>().GetItems<SoftToken>().Single(t => t.ID == alice.ID);
        // Once the approval has gone through, the stored copy must have IsDirty cleared.
        Assert.False(stored.IsDirty);
    }

    [Fact]
    public async Task Job3_manual_add_saves_a_key_refuses_a_wrong_key_and_activates_a_soft_token()
    {
        await using var server = PhoneFixture.StartServer();
        var softToken = server.State.ProvisionSoftToken();
        var device = PhoneFixture.StartPhone();

        OpenAccountType(device, "GitHub");
        device.Execute("type #field1 carol");
        // A key with characters outside the Base32 alphabet must be refused with a dialog while
        // the form stays open, so only the key is retyped below.
        device.Execute("type #field2 not-base32!");
        device.Execute("tap Submit");
        Assert.Contains("Please check the entered information.", PhoneFixture.WaitForScreen(device, "OK"));
        device.Execute("tap OK");
        device.Execute("type #field2 JBFHX9CSUMMI2IFV");
        device.Execute("tap Submit");
        Assert.Contains("#tvUserName \"carol\"", PhoneFixture.WaitForScreen(device, "#rvMainList"));

        AddSoftToken(device, softToken);
        // Waiting for the serial and then checking for carol shows the soft token was added
        // without replacing the earlier account.
        Assert.Contains("#tvUserName \"carol\"", PhoneFixture.WaitForScreen(device, $"\"{softToken.Serial}\""));
        Assert.True(softToken.Activated);
    }

    [Fact]
    public async Task Job4_an_account_shows_its_code_and_countdown_copies_it_and_a_soft_token_moves_its_counter_on()
    {
        await using var server = PhoneFixture.StartServer();
        var softToken = server.State.ProvisionSoftToken();
        var device = PhoneFixture.StartPhone();
        device.Execute("tap #button_add_account");
        device.Execute($"scan {BobLink}");
        PhoneFixture.WaitForScreen(device, "\"bob\"");

        device.Execute("tap bob");
        // The code is computed before and after the wait because a 30-second step can roll over
        // meanwhile, and either value is accepted.
        var before = Totp(Base32("JBFHX9CSUMMI2IFV"), DateTimeOffset.UtcNow);
        var screen = PhoneFixture.WaitForScreen(device, "Tap to copy");
        var after = Totp(Base32("JBFHX9CSUMMI2IFV"), DateTimeOffset.UtcNow);
        // The screen groups the six digits as three and three, for example "123 456", and the
        // space is removed before comparing.
        var code = Regex.Match(screen, "\"(\\d{3} \\d{3})\"").Groups[1].Value;
        Assert.Contains(code.Replace(" ", string.Empty), new[] { before, after });
        Assert.Matches("ProgressBarX \\d+/6000", screen);

        device.Execute("tap Tap to copy");
        screen = device.Execute("screen");
        Assert.Contains("toast \"Copied to clipboard\"", screen);
        Assert.Contains($"clipboard \"{code}\"", screen);

        device.Execute("back");
        AddSoftToken(device, softToken);
        PhoneFixture.WaitForScreen(device, $"\"{softToken.Serial}\"");
        // The seed arrives as hex and is used directly as the HMAC key.
        var seed = Convert.FromHexString(softToken.Seed);
        device.Execute($"tap {softToken.Serial}");
        // The first password after activation comes from counter 0 with 8 digits.
        Assert.Contains($"\"{Grouped(Hotp(seed, 0, 8))}\"", PhoneFixture.WaitForScreen(device, "Tap to copy"));

        // The button comes back when the current period ends.
        PhoneFixture.WaitForScreen(device, "Get password", 35);
        device.Execute("tap Get password");
        Assert.Contains($"\"{Grouped(Hotp(seed, 1, 8))}\"", PhoneFixture.WaitForScreen(device, "Tap to copy"));
        // Two passwords were taken, from counters 0 and 1, so the stored counter must have moved
        // on to 2.
        Assert.Equal(2, Mvx.IoCProvider.Resolve<ITokenService>().GetTokens().Single(t => t.UserName == softToken.Serial).Counter);
    }

    /// <summary>
    /// This waits for Submit so the form's fields exist before the caller types into them.
    /// </summary>
    private static void OpenAccountType(Device device, string type)
    {
        device.Execute("tap #button_add_account");
        device.Execute("tap Add account");
        device.Execute($"tap {type}");
        PhoneFixture.WaitForScreen(device, "Submit");
    }

    /// <summary>
    /// This fails the test unless the server confirms activation, and it dismisses the dialog so
    /// the token list is showing again.
    /// </summary>
    private static void AddSoftToken(Device device, SoftTokenRecord softToken)
    {
        OpenAccountType(device, "AuthAnvil SoftToken");
        device.Execute($"type #field1 {softToken.Serial}");
        device.Execute($"type #field2 {softToken.Pin}");
        device.Execute("tap Submit");
        Assert.Contains("The token has been activated.", PhoneFixture.WaitForScreen(device, "OK"));
        device.Execute("tap OK");
    }

    /// <summary>
    /// The space goes at the midpoint, so "12345678" gives "1234 5678" and "123456" gives "123
    /// 456".
    /// </summary>
    private static string Grouped(string code) => code.Insert(code.Length / 2, " ");

    /// <summary>
    /// RFC 6238 with HMAC-SHA1, a 30-second step and 6 digits.
    /// </summary>
    private static string Totp(byte[] key, DateTimeOffset at) => Hotp(key, at.ToUnixTimeSeconds() / 30, 6);

    /// <summary>
    /// RFC 4226: dynamic truncation of HMAC-SHA1 over the big-endian counter.
    /// </summary>
    private static string Hotp(byte[] key, long counter, int digits)
    {
        // GetBytes returns the 8 bytes in machine order, and the bytes are reversed on
        // little-endian machines to get the big-endian counter; for example, counter 1 becomes 00
        // 00 00 00 00 00 00 01.
        var message = BitConverter.GetBytes(counter);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(message);
        var hash = HMACSHA1.HashData(key, message);
        // The low 4 bits of the last byte give an offset of 0 to 15, so reading up to offset + 3
        // stays inside the 20-byte SHA-1 hash.
        var offset = hash[^1] & 0x0f;
        // Masking the top bit with 0x7f keeps the 31-bit result non-negative before the modulo.
        var binary = (hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3];
        // This keeps the last digits and pads with leading zeros; for example, 1234567 with 8
        // digits gives "01234567".
        return (binary % (int)Math.Pow(10, digits)).ToString().PadLeft(digits, '0');
    }

    private static byte[] Base32(string text)
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        // Each character becomes 5 bits, so the 16 characters of the test secret give 80 bits.
        var bits = string.Concat(text.Select(c => Convert.ToString(alphabet.IndexOf(c), 2).PadLeft(5, '0')));
        // Only whole bytes are kept: 80 bits give 10 bytes, and any remainder under 8 bits is
        // dropped.
        return Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
    }
}
