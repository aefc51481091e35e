// Stand-in sign-in server: everything the server knows, kept in memory for the life of the process.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Pridavex.AuthServer.Models;

namespace Pridavex.AuthServer;

/// <summary>
/// Accounts and their registered devices, sign-in requests with their answers, and soft tokens.
/// All members are safe to call from several threads.
/// </summary>
public class AuthServerState
{
    private readonly object gate = new();
    private readonly Dictionary<string, AccountRecord> accounts = new();
    private readonly Dictionary<string, SignInRequestRecord> requests = new();
    private readonly List<AnswerRecord> answers = new();
    private readonly Dictionary<string, SoftTokenRecord> softTokens = new();
    private readonly RSA serverKey = RSA.Create(2048);

    public AuthServerState(string homeRealm)
    {
        HomeRealm = homeRealm;
        ServiceKey = PayloadCrypto.ToPublicKeyString(serverKey);
    }

    /// <summary>
    /// host:port, the hr= value of account links and the homeRealm of push content.
    /// </summary>
    public string HomeRealm { get; }

    /// <summary>
    /// The server's public key string, sent to devices as GcmInfoModel.ServiceKey.
    /// </summary>
    public string ServiceKey { get; }

    /// <summary>
    /// Where the server reports what happens; the console by default.
    /// </summary>
    public TextWriter Output { get; set; } = Console.Out;

    public IReadOnlyList<AccountRecord> Accounts
    {
        get { lock (gate) return accounts.Values.ToList(); }
    }

    public IReadOnlyList<SignInRequestRecord> Requests
    {
        get { lock (gate) return requests.Values.OrderBy(r => r.CreatedAt).ToList(); }
    }

    public IReadOnlyList<AnswerRecord> Answers
    {
        get { lock (gate) return answers.ToList(); }
    }

    public IReadOnlyList<SoftTokenRecord> SoftTokens
    {
        get { lock (gate) return softTokens.Values.ToList(); }
    }

    public AccountRecord FindAccount(string accountHash)
    {
        lock (gate) return accounts.GetValueOrDefault(accountHash);
    }

    public SignInRequestRecord FindRequest(string authId)
    {
        lock (gate) return requests.GetValueOrDefault(authId);
    }

    /// <summary>
    /// Makes an account with a fresh TOTP secret and registration id; its link points the app here.
    /// </summary>
    public AccountRecord CreateAccount(string userName, string issuer)
    {
        var secret = Base32.Encode(RandomNumberGenerator.GetBytes(20));
        var registrationId = RandomNumberGenerator.GetHexString(24, lowercase: true);
        var label = Uri.EscapeDataString(issuer) + ":" + Uri.EscapeDataString(userName);
        var account = new AccountRecord
        {
            AccountHash = RandomNumberGenerator.GetHexString(32, lowercase: true),
            UserName = userName,
            Issuer = issuer,
            Secret = secret,
            RegistrationId = registrationId,
            GcmId = Guid.NewGuid().ToString("N"),
            Link = $"otpauth://totp/{label}?secret={secret}&issuer={Uri.EscapeDataString(issuer)}&reg={registrationId}&hr={HomeRealm}"
        };
        lock (gate) accounts.Add(account.AccountHash, account);
        Output.WriteLine($"Account {account.AccountHash} ({issuer}: {userName}) link: {account.Link}");
        return account;
    }

    /// <summary>
    /// Registration info for an unused registration id; null when the id is unknown or used.
    /// </summary>
    public GcmInfoModel GetRegistrationInfo(string registrationId)
    {
        lock (gate)
        {
            var account = FindByRegistrationId(registrationId);
            return account == null
                ? null
                : new GcmInfoModel { AccountHash = account.AccountHash, ServiceKey = ServiceKey, GcmId = account.GcmId };
        }
    }

    /// <summary>
    /// Stores the device key and Firebase token, uses up the registration id and queues the
    /// activation sign-in request. Null when the id is unknown or used.
    /// </summary>
    public SignInRequestRecord RegisterDevice(string registrationId, string environment, AuthRegistrationRequest registration)
    {
        AccountRecord account;
        lock (gate)
        {
            account = FindByRegistrationId(registrationId);
            if (account == null)
            {
                return null;
            }

            account.Registered = true;
            account.RegisteredAt = DateTimeOffset.UtcNow;
            account.Environment = environment;
            account.DevicePublicKey = registration.PublicKey;
            account.FirebaseToken = registration.NativePushDeviceId;
            account.PushToken = registration.PushToken;
            account.Registration = registration;
        }

        Output.WriteLine($"Device registered for account {account.AccountHash} ({registration.ModelName}, Firebase token {account.FirebaseToken})");
        return AddRequest(account, DateTimeOffset.UtcNow, isActivation: true);
    }

    /// <summary>
    /// Queues a sign-in request for a registered account; createdAt defaults to now. Null when the
    /// account is unknown or has no device yet.
    /// </summary>
    public SignInRequestRecord CreateRequest(string accountHash, DateTimeOffset? createdAt = null)
    {
        var account = FindAccount(accountHash);
        if (account == null || !account.Registered)
        {
            return null;
        }

        return AddRequest(account, createdAt ?? DateTimeOffset.UtcNow, isActivation: false);
    }

    /// <summary>
    /// Unanswered requests of an account; null when the account is unknown.
    /// </summary>
    public List<PushRequestInfoModel> PendingRequests(string accountHash)
    {
        lock (gate)
        {
            if (!accounts.ContainsKey(accountHash))
            {
                return null;
            }

            return requests.Values
                .Where(r => r.AccountHash == accountHash && r.Answer == null)
                .OrderBy(r => r.CreatedAt)
                .Select(r => new PushRequestInfoModel { AuthId = r.AuthId, Expiry = r.Expiry })
                .ToList();
        }
    }

    /// <summary>
    /// The request details sealed for the account's device; null when the request is unknown or
    /// already answered. An expired request is still served so the app can show it as expired.
    /// </summary>
    public AccountResponseModel GetRequestDetails(string authId)
    {
        SignInRequestRecord request;
        AccountRecord account;
        lock (gate)
        {
            request = requests.GetValueOrDefault(authId);
            if (request == null || request.Answer != null)
            {
                return null;
            }

            account = accounts[request.AccountHash];
        }

        var infoJson = JsonConvert.SerializeObject(request.Info);
        var payload = PayloadCrypto.SealRequestDetails(infoJson, serverKey, account.DevicePublicKey);
        return new AccountResponseModel { Payload = payload, AccountHash = account.AccountHash };
    }

    /// <summary>
    /// Decrypts and verifies an answer and records it. NotFound for an unknown, expired or answered
    /// request; Invalid (with a message) when the body does not open or names another request.
    /// </summary>
    public AnswerOutcome RecordAnswer(string authId, string compactJwe, out string message)
    {
        message = null;
        SignInRequestRecord request;
        AccountRecord account;
        lock (gate)
        {
            request = requests.GetValueOrDefault(authId);
            if (request == null || request.Answer != null || request.IsExpired(DateTimeOffset.UtcNow))
            {
                return AnswerOutcome.NotFound;
            }

            account = accounts[request.AccountHash];
        }

        AuthRegistrationRequest payload;
        try
        {
            var json = PayloadCrypto.OpenAnswer(compactJwe.Trim(), serverKey, account.DevicePublicKey);
            payload = JsonConvert.DeserializeObject<AuthRegistrationRequest>(json);
        }
        catch (Exception ex)
        {
            message = "The answer could not be decrypted and verified: " + ex.Message;
            return AnswerOutcome.Invalid;
        }

        if (payload == null || payload.AuthId != authId)
        {
            message = "The answer names another sign-in request.";
            return AnswerOutcome.Invalid;
        }

        var answer = new AnswerRecord
        {
            AuthId = authId,
            AccountHash = account.AccountHash,
            Allowed = payload.Allowed,
            IsAllowed = bool.TryParse(payload.Allowed, out var allowed) && allowed,
            Reason = payload.Reason,
            ReceivedAt = DateTimeOffset.UtcNow,
            Payload = payload
        };

        lock (gate)
        {
            if (request.Answer != null)
            {
                return AnswerOutcome.NotFound;
            }

            request.Answer = answer;
            answers.Add(answer);
        }

        Output.WriteLine($"Answer to {authId} ({account.Issuer}: {account.UserName}): allowed={answer.Allowed} reason={answer.Reason}");
        return AnswerOutcome.Recorded;
    }

    /// <summary>
    /// Makes a soft token: an 8-digit serial, a 6-digit activation PIN and a 24-byte seed kept as hex.
    /// </summary>
    public SoftTokenRecord ProvisionSoftToken()
    {
        SoftTokenRecord token;
        lock (gate)
        {
            string serial;
            do
            {
                serial = RandomNumberGenerator.GetInt32(10_000_000, 100_000_000).ToString();
            }
            while (softTokens.ContainsKey(serial));

            token = new SoftTokenRecord
            {
                Serial = serial,
                Pin = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6"),
                Seed = RandomNumberGenerator.GetHexString(48)
            };
            softTokens.Add(serial, token);
        }

        Output.WriteLine($"Soft token serial {token.Serial} PIN {token.Pin} (seed {token.Seed})");
        return token;
    }

    /// <summary>
    /// For a known, not yet activated serial with the right PIN: 'Y' + Base64 of the seed text
    /// (65 characters). Null otherwise.
    /// </summary>
    public string ActivateSoftToken(string serial, string pin)
    {
        lock (gate)
        {
            if (!softTokens.TryGetValue(serial, out var token) || token.Activated || token.Pin != pin)
            {
                return null;
            }

            token.Activated = true;
            Output.WriteLine($"Soft token {serial} activated");
            return "Y" + Convert.ToBase64String(Encoding.UTF8.GetBytes(token.Seed));
        }
    }

    private AccountRecord FindByRegistrationId(string registrationId)
        => accounts.Values.FirstOrDefault(a => a.RegistrationId == registrationId && !a.Registered);

    private SignInRequestRecord AddRequest(AccountRecord account, DateTimeOffset createdAt, bool isActivation)
    {
        var authId = Guid.NewGuid().ToString("N");
        var request = new SignInRequestRecord
        {
            AuthId = authId,
            AccountHash = account.AccountHash,
            CreatedAt = createdAt,
            IsActivation = isActivation,
            Info = new RequestorInfoModel
            {
                AccountHash = account.AccountHash,
                CompanyName = account.Issuer,
                UserName = account.UserName,
                Location = new LocationModel { Ip = "127.0.0.1", FriendlyLocation = "localhost" },
                UnixTime = createdAt.ToUnixTimeMilliseconds().ToString()
            },
            PushContent = JsonConvert.SerializeObject(new { authId, homeRealm = HomeRealm }),
            FirebaseToken = account.FirebaseToken
        };
        lock (gate) requests.Add(authId, request);
        Output.WriteLine($"Sign-in request {authId} for account {account.AccountHash}; push content {request.PushContent} to Firebase token {request.FirebaseToken}");
        return request;
    }
}
