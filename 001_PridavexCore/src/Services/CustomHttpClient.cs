/*
 * Sends one JSON request to a fixed HTTPS host and folds every outcome into a ResponseWrapper
 * instead of throwing. RequestServer first checks reachability, then builds a GET or POST
 * depending on whether a payload was given, sends it with a fresh HttpClient, and maps the status
 * code to a success value or an error message. GetContentForObject turns the payload into the
 * request body, and ServerError is the shape read from a BadRequest body.
 */
using System.Net.WebSockets;
using Microsoft.Extensions.Logging;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Common.Core.Services;
using Newtonsoft.Json;

namespace Pridavex.Core.Services;

public class CustomHttpClient
{
    private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<CustomHttpClient>();
    /// <summary>
    /// Set only by the address constructor; the parameterless one leaves it null.
    /// </summary>
    private readonly string _baseAddress;

    public CustomHttpClient()
    {
    }

    public CustomHttpClient(string serviceAddress)
    {
        // Callers supply only the host part; the scheme is always https.
        _baseAddress = $"https://{serviceAddress}";
    }

    public async Task<ResponseWrapper<TResult, string>> RequestServer<TData, TResult>(string apiMethod,
        TData dataToPost, CancellationToken cancellationToken = default)
    {
        var result = new ResponseWrapper<TResult, string>();

        var networkStatus = await ReachabilityService.CheckInternetConnectionStatusAsync().ConfigureAwait(false);

        Log.LogInformation("Network status is {networkStatus}", networkStatus);

        // Cancellation seen here returns the wrapper without calling SetSuccess or SetFailed and
        // without a StatusCode.
        if (cancellationToken.IsCancellationRequested)
        {
            return result;
        }

        if (networkStatus != NetworkStatus.Success)
        {
            result.SetFailed(networkStatus.GetErrorMessage());
            return result;
        }

        TResult responseData = default;

        try
        {
            // A null payload selects GET with no body, and anything else becomes a POST. TrimStart
            // drops leading slashes, so "/login" and "login" both give exactly one slash after the
            // host.
            var request = new HttpRequestMessage
            {
                RequestUri = new Uri($"{_baseAddress}/{apiMethod.TrimStart('/')}"),
                Method = dataToPost == null ? HttpMethod.Get : HttpMethod.Post
            };

            Log.LogInformation("RequestServer {request.RequestUri}", request.RequestUri);
            Log.LogInformation("RequestServer {request.Method}", request.Method);

            if (dataToPost != null)
            {
                request.Content = GetContentForObject(dataToPost);
            }

            using var httpClient = new HttpClient();
            // A send that takes longer than 30 seconds surfaces as TaskCanceledException and is
            // handled in the outer catch.
            httpClient.Timeout = TimeSpan.FromSeconds(30);
            var response = await httpClient.SendAsync(request, cancellationToken);
            
            Log.LogInformation("response.StatusCode : {response.StatusCode}", response.StatusCode);
            
            if (response.IsSuccessStatusCode)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var responseContent = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                
                cancellationToken.ThrowIfCancellationRequested();
                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                cancellationToken.ThrowIfCancellationRequested();
                // A deserialization failure is logged and reported as failed, so a 2xx reply can
                // still yield a failure.
                try
                {
                    responseData = SerializeHelper.DeserializeObject<TResult>(responseContent);
                    Log.LogInformation(
                        "response json: {json}",
                        SerializeHelper.SerializeObject(responseData));

                    result.SetSuccess(responseData);
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, ex.Message);
                    result.SetFailed(ex.Message);
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) 
            {
                result.SetFailed(Lang.ServiceUnavailableError);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
               result.SetFailed(NetworkStatus.ServiceUnavailable.GetErrorMessage());
			}
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // On 400 the server's own message is shown when the body parses and has a
                // non-empty message; otherwise the generic text is used.
                cancellationToken.ThrowIfCancellationRequested();
                var responseContent = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                Log.LogInformation("response {responseContent}", responseContent);
                var deserializeObject = SerializeHelper.DeserializeObject<ServerError>(responseContent);

                if (deserializeObject != null && !string.IsNullOrEmpty(deserializeObject.message))
                {
                    result.SetFailed(deserializeObject.message);
                }
                else
                {
                    result.SetFailed(Lang.ServiceUnavailableError);
                }
            }
            else
            {
                result.SetFailed(Lang.ServiceUnavailableError);
            }
            // Reached for every received response, including failures; early returns and
            // exceptions leave StatusCode unset.
            result.StatusCode = response.StatusCode;
        }
        catch (Exception ex)
        {
            // Caller cancellation and the client timeout both arrive as TaskCanceledException and
            // map to the not-reachable message. An OperationCanceledException from
            // ThrowIfCancellationRequested is not that type, so it is reported with its own
            // message.
            if (ex is TaskCanceledException)
            {
                Log.LogInformation("RequestServer task was canceled");
                result.SetFailed(NetworkStatus.NotReachable.GetErrorMessage());
            }
            else
            {
                Log.LogError(ex, ex.Message);
                result.SetFailed(ex.Message);
            }
        }

        return result;
    }

    private StringContent GetContentForObject(object objToConvert)
    {
        // A string payload is sent as given, so it must already be JSON; other objects are
        // serialized.
        var content = objToConvert is string str ? str : SerializeHelper.SerializeObject(objToConvert);
        // Only the size is logged: the body can hold keys and device secrets.
        Log.LogInformation("Data to post: {length} characters", content.Length);
        return new StringContent(content, null, "application/json");
    }

    /// <summary>
    /// Only the message field of a 400 body is read.
    /// </summary>
    private class ServerError
    {
        public string message { get; set; }
    }
}
