// Stand-in sign-in server: one pending sign-in request in the list the app polls.
namespace Pridavex.AuthServer.Models;

/// <summary>
/// An item of GET api/auth/{accountHash}/requests.
/// </summary>
public class PushRequestInfoModel
{
    public string AuthId { get; set; }
    public DateTimeOffset? Expiry { get; set; }
}
