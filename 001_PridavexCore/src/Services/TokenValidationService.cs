using Pridavex.Core.Enums;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Core.Services;

/// <summary>
/// Checks what the user enters for an account and fetches a soft token's seed from the soft-token
/// service.
/// </summary>
public class TokenValidationService : ITokenValidationService
{
    /// <summary>
    /// The RFC 4648 base32 alphabet, upper case.
    /// </summary>
    public static string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>
    /// host:port of the soft-token service, read from PRIDAVEX_SOFTTOKEN_ADDRESS at start.
    /// </summary>
    public static string SoftTokenServiceAddress { get; set; } =
        Environment.GetEnvironmentVariable("PRIDAVEX_SOFTTOKEN_ADDRESS");

    private const int MaxNameLength = 64;
    private const int MaxSecretKeyLength = 128;
    private const int MinBase32SecretKeyLength = 16;

    // 'Y' or 'N' followed by 64 base64 characters.
    private const int SoftTokenLength = 65;
    private const int SoftTokenDecodedLength = 48;

    /// <summary>
    /// Not blank, and at most 64 characters once trimmed.
    /// </summary>
    public bool IsValidUserName(string userName)
        => !string.IsNullOrWhiteSpace(userName) && userName.Trim().Length <= MaxNameLength;

    /// <summary>
    /// At most 64 characters once trimmed. It may be empty, because accounts of the Other type are
    /// saved without a service name.
    /// </summary>
    public bool IsValidServiceName(string serviceName)
        => (serviceName?.Trim().Length ?? 0) <= MaxNameLength;

    /// <summary>
    /// For the soft-token type the key is the activation PIN: not blank and at most 128 characters.
    /// For every other type it is base32 (any case, '=' padding only at the end) with at least 16
    /// and at most 128 characters.
    /// </summary>
    public bool IsValidSecretKey(string secretKey, AccountType accountType)
    {
        if (string.IsNullOrWhiteSpace(secretKey) || secretKey.Length > MaxSecretKeyLength)
        {
            return false;
        }

        if (accountType == AccountType.AuthAnvilSoftToken)
        {
            return true;
        }

        var data = secretKey.TrimEnd('=');
        return data.Length >= MinBase32SecretKeyLength
               && data.All(c => Base32Alphabet.Contains(char.ToUpperInvariant(c)));
    }

    /// <summary>
    /// True for a 65-character value of 'Y' or 'N' followed by 64 base64 characters; otherwise
    /// false with an alert asking to check the entered serial number and PIN.
    /// </summary>
    public bool IsValidSoftToken(string softToken, out AlertConfig additionalValidationMessage)
    {
        additionalValidationMessage = null;

        if (softToken != null
            && softToken.Length == SoftTokenLength
            && (softToken[0] == 'Y' || softToken[0] == 'N')
            && Convert.TryFromBase64String(softToken[1..], new byte[SoftTokenDecodedLength], out _))
        {
            return true;
        }

        additionalValidationMessage = new AlertConfig(Lang.Error, Lang.CheckEnteredInformation);
        return false;
    }

    /// <summary>
    /// POST /api/softtoken on SoftTokenServiceAddress with the serial and PIN in the body, so they
    /// stay out of the logged address; a successful response holds the soft-token value as a JSON
    /// string.
    /// </summary>
    public Task<ResponseWrapper<string, string>> GetSoftTokenResponse(string serialNumber, string activationPin)
        => new CustomHttpClient(SoftTokenServiceAddress).RequestServer<object, string>("/api/softtoken", new { serial = serialNumber, pin = activationPin });

    /// <summary>
    /// (user name max length, secret key max length), the same for every account type.
    /// </summary>
    public (int, int) GetEditFieldsLengthInfo(AccountType accountType)
        => (MaxNameLength, MaxSecretKeyLength);
}
