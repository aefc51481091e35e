// Stand-in sign-in server: registration info the app reads before registering its device.
namespace Pridavex.AuthServer.Models;

/// <summary>
/// Answer to GET api/auth/registerdevice/{registrationId}/{environment}.
/// </summary>
public class GcmInfoModel
{
    public string AccountHash { get; set; }
    public string ServiceKey { get; set; }
    public string GcmId { get; set; }
}
