// Stand-in sign-in server: who asks to sign in, as the app shows it on its Login screen.
using Newtonsoft.Json;

namespace Pridavex.AuthServer.Models;

/// <summary>
/// The signed content of a sign-in request; Timestamp is the request time in Unix milliseconds.
/// </summary>
public class RequestorInfoModel
{
    [JsonProperty("account")]
    public string AccountHash { get; set; }

    [JsonProperty("CompanyName")]
    public string CompanyName { get; set; }

    [JsonProperty("Username")]
    public string UserName { get; set; }

    [JsonProperty("Location")]
    public LocationModel Location { get; set; }

    [JsonProperty("Timestamp")]
    public string UnixTime { get; set; }

    [JsonProperty("AppIcon")]
    public string IconUrl { get; set; }
}
