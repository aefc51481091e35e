using Pridavex.Core.ApiModels;
using Pridavex.Core.Entity;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.ViewModels;

namespace Pridavex.Core.Services.Interfaces;

/// <summary>
/// Defines methods for managing push notification services, including registration, event handling, and message broadcasting.
/// </summary>
public interface IPushService
{
    /// <summary>
    /// Loads the resources or data required for the current instance.
    /// </summary>
    void Load();

    /// <summary>
    /// Processes the result of an authentication confirmation and sends the appropriate push notification response.
    /// </summary>
    Task ProcessConfirmationRequest(Auth auth, AuthAnswer authAnswer = null, bool isCheckForPendingNeeded = true);

    /// <summary>
    /// Checks for pending push notification confirmations from the backup channel and processes them if found.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task CheckPendingConfirmationsFromBackupChannelAsync();
    
    /// <summary>
    /// Retrieves the current Google Cloud Messaging (GCM) registration information.
    /// </summary>
    /// <returns>A task representing the asynchronous operation with the GCM registration result.</returns>
    Task<ResponseWrapper<GCMInfoModel, string>?> GetGcmRegistrationInfoAsync(Token token);

    /// <summary>
    /// Registers the specified device for push notifications or update.
    /// </summary>
    /// <param name="token">Current registration token</param>
    /// <param name="gcmInfoModel">The rigistartion model</param>
    /// <returns>task representing response or message errror</returns>
    Task<ResponseWrapper<string, string>> RegisterDevice(Token token, GCMInfoModel gcmInfoModel);

    /// <summary>
    /// Account info
    /// This REST call retrieves the number of devices activated with an account and the number of devices still available to be activated
    /// </summary>
    Task<ResponseWrapper<AccountResponseModel, string>?> GetAccountInfo(string authId, string homeRealm);

    /// <summary>
    /// Sends a confirmation response.
    /// </summary>
    /// <param name="allowed">Whether the request is allowed.</param>
    /// <param name="reason">The reason.</param>
    /// <param name="authId">The request identifier.</param>
    /// <param name="homeRealm">The home realm.</param>
    /// <param name="accountHash">The account hash.</param>
    /// <returns>Response wrapper.</returns>
    Task<ResponseWrapper<string, string>> SendConfirmationResponseAsync(string allowed, string reason, string authId,
        string homeRealm, string? accountHash = null);

    /// <summary>
    /// Tries to find pending requests for the current user.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task with auth data.</returns>
    Task<Auth?> TryFindPendingRequestsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Registers the device with the push provider asynchronously.
    /// </summary>
    Task RegisterWithPushProviderAsync();

    /// <summary>
    /// Clears the history of push notification hashcodes to allow re-processing of previously handled notifications.
    /// </summary>
    void ClearPushHashcodeHistory();
}
