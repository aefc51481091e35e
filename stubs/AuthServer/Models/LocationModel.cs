// Stand-in sign-in server: where a sign-in request comes from.
namespace Pridavex.AuthServer.Models;

public class LocationModel
{
    public string Ip { get; set; }
    public string FriendlyLocation { get; set; }
}
