/*
 * Runs push-based sign-in confirmation on the device. It registers the device with a home realm
 * server, polls that server for pending confirmation requests, and then either sends a signed and
 * encrypted answer or opens a login screen so the user can decide. Registration calls
 * GetGcmRegistrationInfoAsync and then RegisterDevice. RegisterDevice stores the account hash, the
 * server key and a new key pair, then records a HomeRealm row that later polling walks through.
 * ProcessConfirmationRequest is serialized by a static semaphore; it fetches account info, may
 * switch to a newer pending request, and drops repeats by hash code and unix time before answering
 * or navigating. A static processing state lets background polling stand aside while a QR or
 * notification flow is running.
 */
using Pridavex.Core.ApiModels;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Entity;
using Pridavex.Core.Entity.DB;
using Pridavex.Core.Helpers;
using Pridavex.Core.Infrastructure;
using Pridavex.Core.Infrastructure.Extensions;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Interfaces.Cryptography;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Common.Core.Services;
using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Core.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Pridavex.Core.Services
{
    /// <summary>
    /// Subclasses supply Platform, OperatingSystemVersion, DeviceModel and Version, which
    /// CreateAuthRegistrationRequest copies into every registration and confirmation request; a
    /// Platform of exactly "Android" also sets MobileOperatingSystem to 1.
    /// </summary>
    public abstract class BasePushService : IPushService
    {
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<BasePushService>();
        /// <summary>
        /// Static with a count of 1, so only one ProcessConfirmationRequest runs at a time across
        /// all instances; a second caller waits until the first one's finally block releases it.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only StartQrCodeProcessing and StartNotificationProcessing make
        /// ShouldIgnoreBackgroundFetching true; the other values let background polling run.
        /// </summary>
        public enum ProcessingState
        {
            None,
            StartQrCodeProcessing,
            StartNotificationProcessing,
            Completed,
            Error,
            Cancelled
        }

        /// <summary>
        /// Shared by all instances; within this class it is only assigned Completed, at the end of
        /// ProcessConfirmationRequest.
        /// </summary>
        public static ProcessingState PushProcessingState { get; set; }
        /// <summary>
        /// Checked by CheckPendingConfirmationsFromBackupChannelAsync so background polling does
        /// not start a second processing run while a QR or notification flow is in progress.
        /// </summary>
        public static bool ShouldIgnoreBackgroundFetching => PushProcessingState == ProcessingState.StartQrCodeProcessing || PushProcessingState == ProcessingState.StartNotificationProcessing;

        protected readonly PromptService.IPromptService PromptService;
        public const string ProductionEnvironment = "productionpassly";

        protected readonly IHomeRealmDbService HomeRealmDbService;

        private readonly string environment;
        protected readonly ICryptographyService Cryptography;
        protected abstract string Platform { get; }
        protected abstract string OperatingSystemVersion { get; }
        protected abstract string DeviceModel { get; }
        protected abstract string Version { get; }

        protected readonly PushDataStorage StorageService;
        /// <summary>
        /// Maps the hash code of a requestor info model to the unix time string last accepted for
        /// it, so repeated deliveries of the same request are skipped; it is written only inside
        /// the semaphore-guarded section and emptied by ClearPushHashcodeHistory.
        /// </summary>
        private readonly Dictionary<int, string> _hashcodeToUnitTimeHistory = new Dictionary<int, string>();

        protected BasePushService(string environment, ICryptographyService cryptography, IStorageService storageService, IHomeRealmDbService homeRealmDb, PromptService.IPromptService promptService)
        {
            this.environment = environment;
            Cryptography = cryptography;
            StorageService = new PushDataStorage(storageService);
            this.HomeRealmDbService = homeRealmDb;
            PromptService = promptService;
            // Runs in the constructor so that a push tag exists before any registration request
            // reads PushTagString.
            Load();
        }


        public
        void Load()

        {
            // Generates the tag only when storage has none, so the same 100-character tag is
            // reused across launches and the PushToken sent to the server stays stable.
            if (string.IsNullOrEmpty(StorageService.PushTagString))
            {
                StorageService.PushTagString = Cryptography.GenerateRandomIdentifier(100);
            }
        }

        /// <summary>
        /// The main Workflow for Confirmation approval
        /// </summary>
        public async Task ProcessConfirmationRequest(Auth auth, AuthAnswer? answer = null, bool isCheckForPendingNeeded = true)
        {
            // The semaphore is taken before the try block, and the finally block releases it on
            // every path, including the early returns.
            await SemaphoreSlim.WaitAsync();
            // The original values are captured because auth may be replaced further down, and the
            // first retry lambda must keep using the incoming request.
            var initialAuthId = auth.AuthId;
            var initialHomeRealm = auth.HomeRealm;
            try
            {
                // Fetches the account info with a retry argument of 2; a null response falls
                // through to the expired-request alert.
                var accountInfoResponse = await TaskHelper.RunWithRetriesAsync(() => GetAccountInfo(initialAuthId, initialHomeRealm), 2).ConfigureAwait(false);

                // When the caller asks for it, looks up the newest unexpired request for the same
                // account. If that request has a different AuthId or HomeRealm, processing
                // switches to it. Example: a push arrives for auth A, but the server's latest live
                // request is B, so B is fetched and handled instead.
                if (isCheckForPendingNeeded && accountInfoResponse?.Success == true)
                {
                    // The account hash is matched against HomeRealm.accountId, which
                    // RegisterDevice stored at registration.
                    var pendingRequests = await TryFindPendingRequestsForAccountAsync(accountInfoResponse.Result.AccountHash, CancellationToken.None);
                    if (pendingRequests != null
                        && !(auth.AuthId == pendingRequests.AuthId
                            && auth.HomeRealm == pendingRequests.HomeRealm))
                    {
                        auth = new Auth(pendingRequests.AuthId, pendingRequests.HomeRealm);
                        accountInfoResponse = await TaskHelper.RunWithRetriesAsync(() => GetAccountInfo(auth.AuthId, auth.HomeRealm), 2).ConfigureAwait(false);
                    }
                }

                if (accountInfoResponse?.Success == true)
                {
                    var requestorInfo = accountInfoResponse.Result.InfoModel;
                    // Duplicate detection relies on the info model's GetHashCode, paired with its
                    // UnixTime.
                    var currentTokenHashCode = requestorInfo.GetHashCode();
                    var shouldProcessToken = false;
                    // A UnixTime that cannot be parsed stops processing with only a log entry, and
                    // no alert is shown.
                    if (!DateTimeEx.TryParseUnitxTimeToLocal(requestorInfo.UnixTime, out var localTokenTime))
                    {
                        Log.LogInformation("Wrong token unix time: {time}", requestorInfo.UnixTime);
                        return;
                    }
                    else if (_hashcodeToUnitTimeHistory.ContainsKey(currentTokenHashCode))
                    {
                        // If the stored time fails to parse, shouldProcessToken stays false and
                        // the request is skipped.
                        if (DateTimeEx.TryParseUnitxTimeToLocal(_hashcodeToUnitTimeHistory[currentTokenHashCode], out var history))
                        {
                            // An equal or older time for the same hash counts as a repeat.
                            // Example: the history holds 1700000000; an incoming 1700000000 is
                            // skipped, while 1700000060 is processed and becomes the new history
                            // value.
                            if (localTokenTime <= history)
                            {
                                Log.LogInformation("History has the same hash code of token: {hashcode} (Local token time: {localTokenTime})", currentTokenHashCode, localTokenTime);
                            }
                            else
                            {
                                shouldProcessToken = true;
                                _hashcodeToUnitTimeHistory[currentTokenHashCode] = requestorInfo.UnixTime;
                            }
                        }
                    }
                    else
                    {
                        shouldProcessToken = true;
                        _hashcodeToUnitTimeHistory.Add(currentTokenHashCode, requestorInfo.UnixTime);
                    }

                    if (!shouldProcessToken)
                    {
                        return;
                    }

                    // A fresh completion source is installed before HandleRequest. With an answer,
                    // HandleRequest completes it at once. On the navigation path, the await below
                    // holds the semaphore until its task completes, so the next confirmation waits
                    // for the current screen.
                    ViewModels.LoginAccountViewModel.ViewAppearedTaskCompletionSource = new TaskCompletionSource<bool>();
                    var requestorAuth = new RequestorAuth
                    {
                        Auth = auth,
                        RequestorInfoModel = requestorInfo
                    };
                    await HandleRequest(requestorAuth, answer);

                    if (ViewModels.LoginAccountViewModel.ViewAppearedTaskCompletionSource is { } taskCompletionSource)
                    {
                        await taskCompletionSource.Task;
                    }
                }
                else if (accountInfoResponse == null || accountInfoResponse.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    // An alert appears for any failure except 404. GetAccountInfo reports a
                    // payload it cannot decrypt as 404, so that case stays silent.
                    PromptService?.ShowAlertDialog(new AlertConfig
                    {
                        Message = Lang.SignInRequestExpired
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers never see a failure from this
                // method.
                Log.LogError(ex, ex.Message);
            }
            finally
            {
                SemaphoreSlim.Release();
                // The state becomes Completed even after an error or an early return, which lets
                // background polling run again.
                PushProcessingState = ProcessingState.Completed;
            }
        }

        /// <summary>
        /// With an answer, replies to the server directly; without one, hands the request to
        /// LoginAccountViewModel for the user to decide.
        /// </summary>
        private async Task HandleRequest(RequestorAuth requestorAuth, AuthAnswer? answer)
        {
            try
            {
                var auth = requestorAuth.Auth;
                if (answer != null)
                {
                    // Allowed is sent in its string form, and the requestor's account hash selects
                    // which stored keys sign and encrypt the reply.
                    var sendConfirmationResponseResult = await SendConfirmationResponseAsync(answer.Allowed.ToString(), answer.Reason, auth.AuthId, auth.HomeRealm, requestorAuth.RequestorInfoModel.AccontHash);

                    if (sendConfirmationResponseResult.Fail)
                    {
                        // The prompt service is resolved from the IoC container here; if none is
                        // registered, the failure is not shown.
                        if (MvvmCross.Mvx.IoCProvider.TryResolve<IPromptService>(out var promptService))
                        {
                            promptService.ShowAlertDialog(new AlertConfig
                            {
                                Title = Lang.Error,
                                Message = sendConfirmationResponseResult.FailResult
                            });
                        }
                    }

                    // Completes the wait in ProcessConfirmationRequest whether the send succeeded
                    // or failed, so the semaphore gets released.
                    ViewModels.LoginAccountViewModel.ViewAppearedTaskCompletionSource?.TrySetResult(true);
                }
                else
                {
                    var navigationService = MvvmCross.Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                    // The navigation parameter carries both the auth and the decrypted requestor
                    // info.
                    await navigationService.Navigate<LoginAccountViewModel, LoginAccountViewModel.LoginAccountParameter>(new LoginAccountViewModel.LoginAccountParameter { RequestorAuth = requestorAuth });
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// After clearing, requests seen before will be processed again when they are delivered.
        /// </summary>
        public void ClearPushHashcodeHistory()
        {
            _hashcodeToUnitTimeHistory.Clear();
        }

        /// <summary>
        /// The base implementation only polls the backup channel; subclasses can override it to add
        /// provider registration.
        /// </summary>
        public virtual async Task RegisterWithPushProviderAsync()
        {
            await CheckPendingConfirmationsFromBackupChannelAsync();
        }

        public virtual async Task CheckPendingConfirmationsFromBackupChannelAsync()
        {
            // Skips polling while a push flow is mid-processing, so the same request is not
            // handled twice.
            if (ShouldIgnoreBackgroundFetching)
            {
                return;
            }

            // The returned flag is not checked: the prompts are shown and polling continues either
            // way.
            await CheckPushNotificationCrucialPermissionsAsync();

            // Returns the first pending auth found across the stored home realms.
            if (await TryFindPendingRequestsAsync(CancellationToken.None) is { } auth)
            {
                // The loading dialog is disposed when this method exits, after processing ends.
                // Passing false skips the pending re-check, because the auth already came from
                // polling.
                using var loadingDialog = PromptService.ShowDisposableLoading(Lang.FetchingAccountInfo);
                await ProcessConfirmationRequest(auth, null, false);
            }
        }

        /// <summary>
        /// Passed as BackgroundExecutor to the notification-settings confirm dialog; the base
        /// version does nothing.
        /// </summary>
        protected virtual void DialogAutoCloseChecker(IDisposable dialog)
        {
        }

        /// <summary>
        /// Check if network is available and it has permission to receive push notification
        /// </summary>
        protected async Task<bool> CheckPushNotificationCrucialPermissionsAsync()
        {
            var hasPermissions = true;
            // A network failure shows an alert but does not return; the notification permission is
            // still requested.
            var networkStatus = await ReachabilityService.CheckInternetConnectionStatusAsync().ConfigureAwait(false);
            if (networkStatus != NetworkStatus.Success)
            {
                await PromptService.ShowAlertDialogAsync(new AlertConfig(Lang.Error, ReachabilityService.GetErrorMessage(networkStatus)));
                hasPermissions = false;
            }

            var permissions = Mvx.IoCProvider.Resolve<INotificationsPermission>();
            var status = await permissions.RequestAsync();
            // Returns true only when the network check passed and permission is granted. Granted
            // but offline gives false; denied always gives false after the settings prompt.
            if (status == PermissionStatus.Granted)
            {
                return hasPermissions;
            }
            else
            {
                var shouldOpenSettings = await PromptService.ShowConfirmDialogAsync(new ConfirmConfig
                {
                    Title = Lang.Warning,
                    Message = Lang.EnableNotfications,
                    CancelText = Lang.Cancel,
                    OkText = Lang.Settings,
                    BackgroundExecutor = DialogAutoCloseChecker
                });
                if (shouldOpenSettings)
                {
                    // Opening the system settings is dispatched to the main thread.
                    MainThread.BeginInvokeOnMainThread(AppInfo.ShowSettingsUI);
                }

                return false;
            }
        }

        /// <summary>
        /// Tries to find the auth by checking the last push request from account database and the request has alive expiry
        /// </summary>
        /// <returns>Return an Auth entity if any request is available</returns>
        public async Task<Auth> TryFindPendingRequestsAsync(CancellationToken token)
        {
            // Each cancellation check returns null rather than throwing, so a cancelled search
            // looks the same as finding nothing.
            if (token.IsCancellationRequested)
            {
                return null;
            }

            // Realms are tried one after another in stored order, and the first one with a live
            // request wins.
            var accountHomeRealms = HomeRealmDbService.GetItems<HomeRealm>();
            foreach (var homeRealm in accountHomeRealms)
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                // A retry count of 1 means each realm gets a single HTTP attempt with no delay.
                var pendingReq = await GetPendingNotificationAsync(homeRealm.homeRealm, homeRealm.accountId, token, 1);
                var isAccountAvailable = pendingReq != null;
                if (isAccountAvailable)
                {
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }
                    return pendingReq;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses only the first HomeRealm row whose accountId matches, and returns null when none
        /// does.
        /// </summary>
        private Task<Auth> TryFindPendingRequestsForAccountAsync(string accountId, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return Task.FromResult<Auth>(null);
            }

            var accountHomeRealm = HomeRealmDbService.GetItems<HomeRealm>().FirstOrDefault(rlm => rlm.accountId == accountId);
            if (accountHomeRealm == null || token.IsCancellationRequested)
            {
                return Task.FromResult<Auth>(null);
            }

            return GetPendingNotificationAsync(accountHomeRealm.homeRealm, accountHomeRealm.accountId, token, retryCount: 1);
        }

        /// <summary>
        /// Asks the realm for the account's requests, up to retryCount times. A successful response
        /// uses up an attempt even when it holds no live request; only failed responses wait 1
        /// second. Example: with 3 attempts, two failures followed by an empty success return null
        /// after about 2 seconds.
        /// </summary>
        private async Task<Auth> GetPendingNotificationAsync(string homeRealm, string accountId, CancellationToken token, int retryCount = 3)
        {
            if (token.IsCancellationRequested)
            {
                return null;
            }

            var http = new CustomHttpClient(homeRealm);
            while (retryCount > 0)
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }

                // The null body and the type arguments make this a fetch of the request list for
                // the account.
                var requestList = await http.RequestServer<string, List<PushRequestInfoModel>>($"/api/auth/{accountId}/requests", null, cancellationToken: token).ConfigureAwait(false);
                if (requestList.Success)
                {
                    // Auth IDs stored as forbidden in the local database are excluded before the
                    // latest request is chosen.
                    var forbiddenAuths = HomeRealmDbService.GetItems<DbForbiddenAuthorizations>().Select(x => x.ForbiddenAuthId);
                    // Picks the request with the latest Expiry; it is used only if that expiry is
                    // still after the current UTC time.
                    var lastRequest = requestList.Result?.Where(x => !forbiddenAuths.Contains(x.AuthId)).OrderByDescending(r => r.Expiry).FirstOrDefault();
                    if (lastRequest != null && DateTime.UtcNow < lastRequest.Expiry)
                    {
                        return new Auth(lastRequest.AuthId, homeRealm);
                    }
                }
                else
                {
                    // Cancellation during this delay ends in a thrown exception, unlike the checks
                    // above, which return null.
                    await Task.Delay(1000, token);
                }

                retryCount--;
            }

            return null;
        }

        /// <summary>
        /// Register current device to the platform
        /// Use Token instead Auth because this method will only use to register the device. Not for logging in the app
        /// </summary>
        public async Task<ResponseWrapper<string, string>> RegisterDevice(Token token, GCMInfoModel gcmRegistrationInfo)
        {
            if (token == null)
            {
                // The token is checked before anything else; the registration info is checked
                // after the HTTP client is created.
                throw new ArgumentNullException("Token can't be null");
            }
            var http = new CustomHttpClient(token.HomeRealm);

            var returnData = new ResponseWrapper<string, string>();
            if (gcmRegistrationInfo == null)
            {
                throw new ArgumentNullException("GCMInfoModel can't be null");
            }

            // These storage writes and the key generation happen before the server call, so a
            // failed registration still leaves the new hash, service key and key pair stored.
            StorageService.AccountHashString = gcmRegistrationInfo.AccountHash;
            StorageService.SetServiceKey(gcmRegistrationInfo.AccountHash, gcmRegistrationInfo.ServiceKey);

            // The key pair must exist before CreateAuthRegistrationRequest reads the public key
            // for this account hash.
            GenerateAndSaveKey(gcmRegistrationInfo);

            var request = CreateAuthRegistrationRequest(gcmRegistrationInfo.AccountHash);

            // Uses the same path as GetGcmRegistrationInfoAsync, but this call sends the
            // registration body.
            var response = await http.RequestServer<AuthRegistrationRequest, string>("/api/auth/registerdevice/" + token.RegistrationId + "/" + environment, request);

            // A 404 here means the registration code is no longer valid, and the user sees the
            // QR-expired message.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                returnData.SetFailed(Lang.QRCodeExpired);
            }
            else if (response.Success)
            {
                // The HomeRealm row is inserted only on success. TryFindPendingRequestsAsync and
                // TryFindPendingRequestsForAccountAsync later walk these rows.
                HomeRealmDbService.Insert(new HomeRealm()
                {
                    key = token.ID,
                    homeRealm = token.HomeRealm,
                    accountId = gcmRegistrationInfo.AccountHash
                });
                returnData.SetSuccess(gcmRegistrationInfo.AccountHash);
            }
            else
            {
                returnData.SetFailed(response.FailResult);
            }

            return returnData;
        }

        private void GenerateAndSaveKey(GCMInfoModel gCMInfoModel)
        {
            // A 2048-bit key pair is created for each account hash. Both halves are exported to
            // storage before the key object is disposed.
            using (var key = Cryptography.GenerateKey(2048))
            {
                var privateKey = key.ToPrivateKey();
                var publicKey = key.ToPublicKey();
                StorageService.SetPrivateKey(gCMInfoModel.AccountHash, privateKey);
                StorageService.SetPublicKey(gCMInfoModel.AccountHash, publicKey);
            }
        }

        private AuthRegistrationRequest CreateAuthRegistrationRequest(string accountHashId)
        {

            // Falls back to a new MvxGeoLocation when no last location is known.
            var loc = Mvx.IoCProvider.Resolve<ILocationService>().GetLastSeenLocation() ?? new MvxGeoLocation();

            string operatingSystemVersion = OperatingSystemVersion;
            string deviceModel = DeviceModel;
            string version = Version;

            // PushToken is the random tag from Load, NativePushDeviceId is the stored SzToken, and
            // PublicKey is the key saved by GenerateAndSaveKey.
            var request = new AuthRegistrationRequest
            {
                LocationTime = ToUnixEpoch(DateTime.UtcNow).ToString(),
                Longitude = loc.Coordinates.Longitude.ToString(),
                Latitude = loc.Coordinates.Latitude.ToString(),
                Altitude = loc.Coordinates.Altitude.ToString(),
                LocationAccuracy = loc.Coordinates.Accuracy.ToString(),

                OsVersion = operatingSystemVersion,
                ModelName = Platform + "-" + deviceModel,

                AppVersion = version,
                DeviceLockEnabled = true,

                PushToken = StorageService.PushTagString,
                NativePushDeviceId = StorageService.SzToken,
                PublicKey = StorageService.GetPublicKey(accountHashId),
                Environment = environment,

                MobileOperatingSystem = Platform == "Android" ? 1 : 0
            };
            return request;
        }

        /// <summary>
        /// Subtracts the 1970 epoch ticks and divides by ticks per second; integer division drops
        /// the fraction. Example: 1970-01-01 00:01:30.9 gives 90. The DateTime Kind is not
        /// considered.
        /// </summary>
        private static long ToUnixEpoch(DateTime date)
        {
            var unixTimestamp = date.Ticks - new DateTime(1970, 1, 1).Ticks;
            unixTimestamp /= TimeSpan.TicksPerSecond;
            return unixTimestamp;
        }

        /// <summary>
        /// Request for auth info
        /// </summary>
        public async Task<ResponseWrapper<AccountResponseModel, string>> GetAccountInfo(string authId, string homeRealm)
        {
            var http = new CustomHttpClient(homeRealm);
            var result = await http.RequestServer<string, AccountResponseModel>($"/api/auth/{authId}", null);
            if (result.Success)
            {
                try
                {
                    // Decrypts the payload with the stored keys. Any exception turns the result
                    // into a failure with status 404, which ProcessConfirmationRequest treats as
                    // silent.
                    result.Result.PopulateFromPayload(StorageService, Cryptography);
                }
                catch (Exception)
                {
                    result.Success = false;
                    result.FailResult = "Unable to extract private key.";
                    result.StatusCode = System.Net.HttpStatusCode.NotFound;
                    return result;
                }
            }
            return result;
        }

        public async Task<ResponseWrapper<string, string>> SendConfirmationResponseAsync(string allowed, string reason, string authId, string homeRealm, string? accountHash = null)
        {
            // Falls back to the last account hash stored by RegisterDevice.
            accountHash ??= StorageService.AccountHashString;
            // Without an account hash, fails with the QR format message and makes no network call.
            if (string.IsNullOrEmpty(accountHash))
            {
                var failedResult = new ResponseWrapper<string, string>();
                failedResult.SetFailed(Lang.QRCodeFormatError);
                return failedResult;
            }

            // The reply reuses the registration request shape, with fresh location and device
            // fields, and adds Allowed, AuthId and Reason.
            var request = CreateAuthRegistrationRequest(accountHash);
            request.Allowed = allowed;
            request.AuthId = authId;
            request.Reason = reason;

            // The serialized request is signed and then encrypted before posting, so the body is a
            // single compact token string.
            var encryptedPayload = SignAndEncryptResponse(SerializeHelper.SerializeObject(request), accountHash);

            CustomHttpClient http = new CustomHttpClient(homeRealm);
            // Retries the post with a retries argument of 3.
            var response = TaskHelper.RunWithRetriesAsync(() => http.RequestServer<string, string>("/api/auth/" + authId, encryptedPayload), retries: 3).ConfigureAwait(false);

            return await response;
        }

        /// <summary>
        /// Builds a nested token: it signs with RS256 using the device private key, then encrypts
        /// that compact token for the server's public key using RSA-OAEP key wrapping, A256GCM
        /// content encryption and DEFLATE compression. Both RSA instances are disposed after
        /// encoding.
        /// </summary>
        private string SignAndEncryptResponse(string toPost, string accountHash)
        {
            var privateKey = StorageService.GetPrivateKey(accountHash);
            using (var rsaPCI = Cryptography.CreatePrivateKeyInstance(privateKey))
            {
                string compactJsonNested = JWE.Encode(toPost, rsaPCI, JwsAlgorithm.RS256);
                var serverPublicKey = StorageService.GetServiceKey(accountHash);
                using (var rsaSI = Cryptography.CreatePublicKeyInstance(serverPublicKey))
                {
                    string compactJsonFull = JWE.Encode(compactJsonNested, rsaSI, JweAlgorithm.RSA_OAEP, JweEncryption.A256GCM, JweCompression.DEF);
                    return compactJsonFull;
                }
            }
        }

        /// <summary>
        /// Register device with Sectional Server by using Authentication Code
        /// </summary>
        public async Task<ResponseWrapper<GCMInfoModel, string>> GetGcmRegistrationInfoAsync(Token token)
        {
            if (token == null)
            {
                throw new ArgumentNullException("Token can't be null");
            }
            var http = new CustomHttpClient(token.HomeRealm);

            var result = new ResponseWrapper<GCMInfoModel, string>();
            // A null body fetches the registration info, which RegisterDevice then consumes.
            var response = await http.RequestServer<string, GCMInfoModel>("/api/auth/registerdevice/" + token.RegistrationId + "/" + environment, null);

            if (response.Success)
            {
                result.SetSuccess(response.Result);
            }
            else
            {
                // A 404 has its failure text replaced with the QR-expired message before it is
                // copied into the result.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    response.SetFailed(Lang.QRCodeExpired);
                }
                result.SetFailed(response.FailResult);
            }

            return result;
        }
    }
}
