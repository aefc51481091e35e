// Stand-in sign-in server: JSON bodies written with Newtonsoft.Json, the serializer the app reads them with.
using Newtonsoft.Json;

namespace Pridavex.AuthServer;

internal static class JsonResult
{
    public static IResult Of(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

    /// <summary>
    /// 400 with {"message": ...}, the error shape the app reads.
    /// </summary>
    public static IResult BadRequest(string message)
        => Results.Text(JsonConvert.SerializeObject(new { message }), "application/json", statusCode: StatusCodes.Status400BadRequest);
}
