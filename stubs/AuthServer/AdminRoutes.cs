// Stand-in sign-in server: the routes a person or a test uses to play the server's side.
namespace Pridavex.AuthServer;

/// <summary>
/// POST /admin/account?user=..&amp;issuer=.., POST /admin/request/{accountHash}, POST /admin/softtoken,
/// GET /admin/answers, GET /admin/devices.
/// </summary>
internal static class AdminRoutes
{
    public const string DefaultIssuer = "Pridavex";

    public static void Map(WebApplication app, AuthServerState state)
    {
        app.MapPost("/admin/account", (string user, string issuer) =>
        {
            if (string.IsNullOrWhiteSpace(user))
            {
                return JsonResult.BadRequest("user is required.");
            }

            return JsonResult.Of(AccountView(state.CreateAccount(user, string.IsNullOrWhiteSpace(issuer) ? DefaultIssuer : issuer)));
        });

        app.MapPost("/admin/request/{accountHash}", (string accountHash) =>
        {
            var request = state.CreateRequest(accountHash);
            return request == null ? Results.NotFound() : JsonResult.Of(RequestView(request, state));
        });

        app.MapPost("/admin/softtoken", () => JsonResult.Of(SoftTokenView(state.ProvisionSoftToken())));

        app.MapGet("/admin/answers", () => JsonResult.Of(AnswersView(state)));

        app.MapGet("/admin/devices", () => JsonResult.Of(DevicesView(state)));
    }

    public static object AccountView(AccountRecord account) => new
    {
        accountHash = account.AccountHash,
        registrationId = account.RegistrationId,
        secret = account.Secret,
        link = account.Link
    };

    public static object RequestView(SignInRequestRecord request, AuthServerState state) => new
    {
        authId = request.AuthId,
        homeRealm = state.HomeRealm,
        accountHash = request.AccountHash,
        expiry = request.Expiry,
        content = request.PushContent,
        firebaseToken = request.FirebaseToken
    };

    public static object SoftTokenView(SoftTokenRecord token) => new
    {
        serial = token.Serial,
        pin = token.Pin,
        seed = token.Seed
    };

    public static object AnswersView(AuthServerState state) => state.Answers.Select(a => new
    {
        authId = a.AuthId,
        accountHash = a.AccountHash,
        allowed = a.Allowed,
        reason = a.Reason,
        latitude = a.Payload?.Latitude,
        longitude = a.Payload?.Longitude,
        receivedAt = a.ReceivedAt
    }).ToList();

    public static object DevicesView(AuthServerState state) => state.Accounts.Where(a => a.Registered).Select(a => new
    {
        accountHash = a.AccountHash,
        userName = a.UserName,
        issuer = a.Issuer,
        publicKey = a.DevicePublicKey,
        firebaseToken = a.FirebaseToken,
        pushToken = a.PushToken,
        modelName = a.Registration?.ModelName,
        osVersion = a.Registration?.OsVersion,
        latitude = a.Registration?.Latitude,
        longitude = a.Registration?.Longitude,
        environment = a.Environment,
        registeredAt = a.RegisteredAt
    }).ToList();
}
