// Stand-in sign-in server: the calls the app makes (registration, pending requests, request details,
// answers, soft-token activation).
using Newtonsoft.Json;
using Pridavex.AuthServer.Models;

namespace Pridavex.AuthServer;

internal static class ApiRoutes
{
    public static void Map(WebApplication app, AuthServerState state)
    {
        app.MapGet("/api/auth/registerdevice/{registrationId}/{environment}", (string registrationId, string environment) =>
        {
            var info = state.GetRegistrationInfo(registrationId);
            return info == null ? Results.NotFound() : JsonResult.Of(info);
        });

        app.MapPost("/api/auth/registerdevice/{registrationId}/{environment}", async (string registrationId, string environment, HttpRequest http) =>
        {
            if (state.GetRegistrationInfo(registrationId) == null)
            {
                return Results.NotFound();
            }

            AuthRegistrationRequest registration;
            try
            {
                registration = JsonConvert.DeserializeObject<AuthRegistrationRequest>(await ReadBodyAsync(http));
            }
            catch (JsonException ex)
            {
                return JsonResult.BadRequest(ex.Message);
            }

            if (string.IsNullOrEmpty(registration?.PublicKey))
            {
                return JsonResult.BadRequest("The registration has no PublicKey.");
            }

            var activation = state.RegisterDevice(registrationId, environment, registration);
            return activation == null ? Results.NotFound() : JsonResult.Of(activation.AccountHash);
        });

        app.MapGet("/api/auth/{accountHash}/requests", (string accountHash) =>
        {
            var pending = state.PendingRequests(accountHash);
            return pending == null ? Results.NotFound() : JsonResult.Of(pending);
        });

        app.MapGet("/api/auth/{authId}", (string authId) =>
        {
            var details = state.GetRequestDetails(authId);
            return details == null ? Results.NotFound() : JsonResult.Of(details);
        });

        app.MapPost("/api/auth/{authId}", async (string authId, HttpRequest http) =>
        {
            var outcome = state.RecordAnswer(authId, await ReadBodyAsync(http), out var message);
            return outcome switch
            {
                AnswerOutcome.Recorded => Results.NoContent(),
                AnswerOutcome.NotFound => Results.NotFound(),
                _ => JsonResult.BadRequest(message)
            };
        });

        app.MapPost("/api/softtoken", async (HttpRequest http) =>
        {
            var activation = JsonConvert.DeserializeAnonymousType(await ReadBodyAsync(http), new { serial = "", pin = "" });
            var value = state.ActivateSoftToken(activation?.serial, activation?.pin);
            return value == null ? Results.NotFound() : JsonResult.Of(value);
        });
    }

    private static async Task<string> ReadBodyAsync(HttpRequest http)
    {
        using var reader = new StreamReader(http.Body);
        return await reader.ReadToEndAsync();
    }
}
