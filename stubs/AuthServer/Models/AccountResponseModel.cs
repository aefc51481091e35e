// Stand-in sign-in server: the sign-in request details the app fetches.
using Newtonsoft.Json;

namespace Pridavex.AuthServer.Models;

/// <summary>
/// Answer to GET api/auth/{authId}: the payload is encrypted to the device key and holds the
/// server-signed <see cref="RequestorInfoModel"/>.
/// </summary>
public class AccountResponseModel
{
    [JsonProperty("payload")]
    public string Payload { get; set; }

    [JsonProperty("account")]
    public string AccountHash { get; set; }
}
