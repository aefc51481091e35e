using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// Computes HMAC-SHA1 one-time passwords: TOTP (RFC 6238) over a base32 secret at the current time,
/// or HOTP (RFC 4226) over raw secret bytes at a given counter.
/// </summary>
public class OneTimePassword
{
    private const int MinDigits = 6;
    private const int MaxDigits = 8;

    private readonly byte[] secret;
    private readonly int digits;
    // Zero for HOTP, which uses the fixed counter instead.
    private readonly int timeStepSeconds;
    private readonly long counter;

    /// <summary>
    /// TOTP: the counter is the number of whole time steps since the Unix epoch when GetCode is
    /// called. Throws on an empty or invalid base32 secret, an unsupported digit count or a time
    /// step of zero or less.
    /// </summary>
    public OneTimePassword(string base32Secret, int digits, int timeStepSeconds)
    {
        if (timeStepSeconds <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(timeStepSeconds), timeStepSeconds, "The time step must be positive.");
        }

        this.secret = FromBase32(base32Secret);
        this.digits = CheckDigits(digits);
        this.timeStepSeconds = timeStepSeconds;
    }

    /// <summary>
    /// HOTP at the given counter. Throws on an empty secret or an unsupported digit count.
    /// </summary>
    public OneTimePassword(byte[] secret, int digits, long counter)
    {
        if (secret == null || secret.Length == 0)
        {
            throw new ArgumentException("The secret is empty.", nameof(secret));
        }

        this.secret = secret;
        this.digits = CheckDigits(digits);
        this.counter = counter;
    }

    /// <summary>
    /// The numeric code; leading zeros are not kept.
    /// </summary>
    public int GetCode()
    {
        var movingFactor = timeStepSeconds > 0
            ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() / timeStepSeconds
            : counter;

        return ComputeHotp(secret, movingFactor, digits);
    }

    /// <summary>
    /// RFC 4226 section 5.3: HMAC-SHA1 of the big-endian counter, dynamic truncation, then modulo
    /// 10^digits.
    /// </summary>
    private static int ComputeHotp(byte[] key, long movingFactor, int digits)
    {
        Span<byte> message = stackalloc byte[8];
        BinaryPrimitives.WriteInt64BigEndian(message, movingFactor);

        var hash = HMACSHA1.HashData(key, message);

        var offset = hash[^1] & 0x0F;
        var binary = ((hash[offset] & 0x7F) << 24)
                     | (hash[offset + 1] << 16)
                     | (hash[offset + 2] << 8)
                     | hash[offset + 3];

        var modulo = 1;
        for (var i = 0; i < digits; i++)
        {
            modulo *= 10;
        }

        return binary % modulo;
    }

    private static int CheckDigits(int digits)
    {
        if (digits < MinDigits || digits > MaxDigits)
        {
            throw new ArgumentOutOfRangeException(nameof(digits), digits, "Only 6 to 8 digits are supported.");
        }

        return digits;
    }

    /// <summary>
    /// Decodes base32 with the alphabet of TokenValidationService, case-insensitive. Whitespace is
    /// skipped, '=' padding may only end the text, and bits that do not fill a whole byte are
    /// dropped. Throws when a character is not in the alphabet or no byte results.
    /// </summary>
    private static byte[] FromBase32(string base32)
    {
        if (string.IsNullOrWhiteSpace(base32))
        {
            throw new ArgumentException("The secret is empty.", nameof(base32));
        }

        var output = new List<byte>(base32.Length * 5 / 8);
        var buffer = 0;
        var bitsInBuffer = 0;
        var paddingSeen = false;

        foreach (var c in base32)
        {
            if (char.IsWhiteSpace(c))
            {
                continue;
            }

            if (c == '=')
            {
                paddingSeen = true;
                continue;
            }

            if (paddingSeen)
            {
                throw new FormatException($"Character '{c}' found after padding.");
            }

            var value = TokenValidationService.Base32Alphabet.IndexOf(char.ToUpperInvariant(c));
            if (value < 0)
            {
                throw new FormatException($"Unknown character '{c}'.");
            }

            buffer = (buffer << 5) | value;
            bitsInBuffer += 5;

            if (bitsInBuffer >= 8)
            {
                bitsInBuffer -= 8;
                output.Add((byte)(buffer >> bitsInBuffer));
                buffer &= (1 << bitsInBuffer) - 1;
            }
        }

        if (output.Count == 0)
        {
            throw new ArgumentException("The secret holds no data.", nameof(base32));
        }

        return output.ToArray();
    }
}
