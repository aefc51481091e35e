/*
 * Checks the one-time password code against known values and through the app's code model.
 * OneTimePassword takes either a byte secret with a counter or a base32 text secret with a period
 * in seconds, and GetCode returns the code as a number. OneTimePasswordProvider returns the same
 * code as text, padded to the digit count. The time-based checks read the 30-second step before
 * and after generating and repeat when a step boundary fell in between, so the expected value is
 * built from the step that was actually used. The last two tests use ITokenGenerationModel from a
 * fresh TestApp, whose output splits the digits with a space.
 */
using System.Text;
using MvvmCross;
using Pridavex.Core.Entity;
using Pridavex.Core.Helpers;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.ViewModels.TokenGeneration;
using Xunit;

namespace Pridavex.Tests;

public class OneTimePasswordTests
{
    private static readonly byte[] Secret = Encoding.ASCII.GetBytes("12345678901234567890");
    /// <summary>
    /// The time-based test expects this text to give the same codes as the Secret bytes.
    /// </summary>
    private const string Base32Secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ";

    /// <summary>
    /// The current step of a 30-second period, as Unix seconds divided by 30; for example, 59 s
    /// gives step 1.
    /// </summary>
    private static long Step => DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;

    // RFC 4226 appendix D (6 digits) and RFC 6238 appendix B, SHA1 (8 digits at unix time / 30).
    [Theory]
    [InlineData(6, 0L, 755224)]
    [InlineData(6, 1L, 287082)]
    [InlineData(6, 2L, 359152)]
    [InlineData(6, 3L, 969429)]
    [InlineData(6, 4L, 338314)]
    [InlineData(6, 5L, 254676)]
    [InlineData(6, 6L, 287922)]
    [InlineData(6, 7L, 162583)]
    [InlineData(6, 8L, 399871)]
    [InlineData(6, 9L, 520489)]
    [InlineData(8, 59L / 30, 94287082)]
    [InlineData(8, 1111111109L / 30, 7081804)]
    [InlineData(8, 1111111111L / 30, 14050471)]
    [InlineData(8, 1234567890L / 30, 89005924)]
    [InlineData(8, 2000000000L / 30, 69279037)]
    [InlineData(8, 20000000000L / 30, 65353130)]
    public void Hotp_matches_the_published_vectors(int digits, long counter, int expected)
    {
        // GetCode returns a number, so an 8-digit code such as 07081804 comes back as 7081804.
        Assert.Equal(expected, new OneTimePassword(Secret, digits, counter).GetCode());
        // The provider keeps leading zeros.
        Assert.Equal(expected.ToString("D" + digits), new OneTimePasswordProvider().GetCode(Secret, digits, counter));
    }

    [Fact]
    public void Totp_is_the_hotp_of_the_current_step_however_the_base32_secret_is_written()
    {
        // Plain, lowercase with spaces, and '=' padded: all three spellings must give the same
        // code.
        foreach (var secret in new[] { Base32Secret, "gezd gnbv gy3t qojq gezd gnbv gy3t qojq", Base32Secret + "====" })
        {
            long step;
            int code;
            string provided;
            do
            {
                step = Step;
                code = new OneTimePassword(secret, 8, 30).GetCode();
                provided = new OneTimePasswordProvider().GetCode(secret, 8, 30);
            }
            while (step != Step);

            // A 30-second period code must equal the counter code for the current step.
            Assert.Equal(new OneTimePassword(Secret, 8, step).GetCode(), code);
            Assert.Equal(code.ToString("D8"), provided);
        }
    }

    [Fact]
    public void Constructors_refuse_bad_input()
    {
        // A blank or single-character secret is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => new OneTimePassword(" ", 6, 30));
        Assert.Throws<ArgumentException>(() => new OneTimePassword("G", 6, 30));
        // A character outside the alphabet, or '=' inside the text, throws FormatException.
        Assert.Throws<FormatException>(() => new OneTimePassword("GEZDGNB1", 6, 30));
        Assert.Throws<FormatException>(() => new OneTimePassword("GEZD=GNBV", 6, 30));
        // Nine digits or a zero period is out of range, and so is five digits with a byte secret.
        Assert.Throws<ArgumentOutOfRangeException>(() => new OneTimePassword(Base32Secret, 9, 30));
        Assert.Throws<ArgumentOutOfRangeException>(() => new OneTimePassword(Base32Secret, 6, 0));
        Assert.Throws<ArgumentException>(() => new OneTimePassword(Array.Empty<byte>(), 6, 0L));
        Assert.Throws<ArgumentOutOfRangeException>(() => new OneTimePassword(Secret, 5, 0L));
    }

    [Fact]
    public void Time_based_code_is_shown_as_two_groups()
    {
        TestApp.Start();
        var model = Mvx.IoCProvider.Resolve<ITokenGenerationModel>();
        long step;
        string shown;
        do
        {
            step = Step;
            shown = model.GetNextCodeString(new CodeInfo(Base32Secret, 8, 30, null));
        }
        while (step != Step);

        // Insert(4, " ") splits the eight digits 4 and 4; for example, 94287082 would be shown as
        // "9428 7082".
        Assert.Equal(new OneTimePassword(Secret, 8, step).GetCode().ToString("D8").Insert(4, " "), shown);
    }

    // Codes are zero padded to the digit count and split in the middle; each on-premises code uses
    // the stored counter and moves it on.
    [Theory]
    [InlineData(6, 0L, "755 224")]
    [InlineData(6, 1111111109L / 30, "081 804")]
    [InlineData(8, 0L, "8475 5224")]
    [InlineData(8, 1111111109L / 30, "0708 1804")]
    public void On_premises_code_is_padded_grouped_and_advances_the_counter(int digits, long counter, string expected)
    {
        var app = TestApp.Start();
        // The on-premises code reads its counter from secure storage under the token ID in
        // CodeInfo, stored there as an XML-serialised Token.
        app.Storage.Store("t1", ObjectSerializerHelper.XmlSerializeToByte(new Token { ID = "t1", Counter = counter }));

        // The secret is passed as hex here, not base32 as on the time-based path.
        var shown = Mvx.IoCProvider.Resolve<ITokenGenerationModel>().GetOnPremCode(new CodeInfo(Convert.ToHexString(Secret), digits, 30, "t1"));

        // For example, 6 digits at counter 1111111109 / 30 gives 81804, which is padded to 081804
        // and split 3 and 3 into "081 804".
        Assert.Equal(expected, shown);
        // After one code, the stored counter has moved on by exactly one.
        Assert.Equal(counter + 1, ObjectSerializerHelper.XmlDeserializeFromBytes<Token>(app.Storage.Retrieve("t1")).Counter);
    }
}
