/*
 * Shows a pending sign-in request from a requestor (company, user, location, time) and lets the
 * user allow or deny it. Initialize reads the RequestorAuth from the navigation parameter. It
 * starts a one-shot timer that sets IsTimeExpired when the remaining time runs out, then builds
 * child view models whose tap commands call AllowAsync or DenyAsync. Each chosen answer goes
 * through SendResponseWithLoadingAsync, which posts it through the model and shows alerts on
 * failure. On 404 or 403 it stores the auth id as forbidden; on success it settles the stored
 * dirty token id and navigates back. ViewDestroy unhooks and disposes the timer, and a repeated
 * call only logs.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Pridavex.Core.ApiModels;
using Pridavex.Core.Infrastructure;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Timer = System.Timers.Timer;
using MvvmCross;
using System.Threading;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Entity.DB;
using Microsoft.Extensions.Logging;

namespace Pridavex.Core.ViewModels
{
    /// <summary>
    /// LoginAccountViewModel
    /// </summary>
    public class LoginAccountViewModel : BaseViewModel<LoginAccountViewModel.LoginAccountParameter>
    {
        #region Field          

        private readonly IPromptService promptService;

        private readonly ILoginAccountModel model;
        /// <summary>
        /// Built from the storage service; its DirtyTokenId is read and cleared after a successful
        /// response.
        /// </summary>
        private readonly PushDataStorage pushDataStorage;

        private ITokenService tokenService;

        /// <summary>
        /// Stays null when no parameter was passed; Initialize then returns early and the Allow and
        /// Deny commands are never created.
        /// </summary>
        private RequestorAuth requestorAuth;

        /// <summary>
        /// Backing field for IsTimeExpired; written from Initialize or from the timer's Elapsed
        /// handler.
        /// </summary>
        private bool isTimeExpired;

        /// <summary>
        /// Created here but armed only in Initialize, and set to null by ViewDestroy so a repeated
        /// destroy can be detected.
        /// </summary>
        private Timer timer;

        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<LoginAccountViewModel>();

        #endregion

        #region Constructor
        public LoginAccountViewModel(IPromptService promptService, ILoginAccountModel model, IStorageService storageService,
            ITokenService tokenService)
        {
            this.pushDataStorage = new PushDataStorage(storageService);
            this.tokenService = tokenService;
            this.promptService = promptService;
            this.model = model;
            DisplayTitle = Lang.Login;
            CloseCommand = new MvxCommand(Close);
            // Interval and handler are set in Initialize, and only when the request has time left.
            timer = new Timer();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Called when [view appeared].
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The completion source is static and completes only once, so TrySetResult keeps later
            // appearances from throwing.
            ViewAppearedTaskCompletionSource.TrySetResult(true);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override Task Initialize()
        {
            requestorAuth = Parameter?.RequestorAuth;
            if (requestorAuth == null)
            {
                return Task.CompletedTask;
            }

            // The remaining time comes from the request's Unix time; for example, 90 seconds left
            // gives a 90000 ms interval below.
            var remain = model.GetRemainTime(requestorAuth.RequestorInfoModel.UnixTime);
            // Zero or negative remaining time marks the request expired at once, and no timer is
            // started.
            if (remain <= TimeSpan.Zero)
            {
                IsTimeExpired = true;
            }
            else
            {
                timer.Interval = remain.TotalMilliseconds;
                // With AutoReset off, the timer fires a single time.
                timer.AutoReset = false;
                timer.Elapsed += TimerOnElapsed;
                timer.Start();
            }

            // Falls back to the default issuer image name when the request carries no icon URL.
            ImageUrl = requestorAuth.RequestorInfoModel.IconUrl ?? TokenService.DefaultIssuerImageName;
            CompanyName = requestorAuth.RequestorInfoModel.CompanyName;

            UserInfoViewModel = new LoginAccountUserInfoViewModel
            {
                Title = requestorAuth.RequestorInfoModel.UserName,
                Hint = "Username",
                IconPath = "icon_person"
            };

            // The title prefers the friendly location over the raw IP, and is null when Location
            // is null; the hint then switches to the generic IP hint.
            LocationInfoViewModel = new LoginAccountUserInfoViewModel
            {
                Title = requestorAuth.RequestorInfoModel.Location?.FriendlyLocation ??
                        requestorAuth.RequestorInfoModel.Location?.Ip,
                Hint = requestorAuth.RequestorInfoModel.Location == null
                    ? Lang.IpAdressHint
                    : $"Location {requestorAuth.RequestorInfoModel.Location.Ip}",
                IconPath = "icon_location_pin"
            };

            TimeInfoViewModel = new LoginAccountUserInfoViewModel()
            {
                Title = requestorAuth.RequestorInfoModel.DisplayDateTime,
                Hint = Lang.Time,
                IconPath = "icon_time"
            };

            DenyButtonViewModel = new LoginAccountButtonViewModel()
            {
                HintText = Lang.Deny,
                ButtonImagePath = "button_deny",
                TapCommand = new MvxAsyncCommand(DenyAsync)
            };

            AllowButtonViewModel = new LoginAccountButtonViewModel()
            {
                HintText = Lang.Allow,
                ButtonImagePath = "button_allow",
                TapCommand = new MvxAsyncCommand(AllowAsync)
            };

            // The display properties are plain auto-properties that raise no change notification,
            // so bindings are refreshed all at once here.
            RaiseAllPropertiesChanged();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Views the destroy.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A null timer means this method already ran once for this instance.
            if (timer != null)
            {
                timer.Elapsed -= TimerOnElapsed;
                timer.Dispose();
                timer = null;
            }
            else
            {
                Log.LogInformation("{ method } is called for the second time.", nameof(ViewDestroy));
            }

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Runs on the timer's thread when the remaining time has elapsed.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            IsTimeExpired = true;
        }
        #endregion

        #region Properties

        public string ImageUrl { get; set; }

        public string CompanyName { get; set; }

        /// <summary>
        /// Gets or sets the time expired text.
        /// </summary>
        /// <value>The time expired text.</value>
        public string TimeExpiredText { get; set; } = Lang.SignInRequestExpired;

        /// <summary>
        /// Gets or sets the user information view model.
        /// </summary>
        /// <value>The user information view model.</value>
        public LoginAccountUserInfoViewModel UserInfoViewModel { get; set; }

        /// <summary>
        /// Gets or sets the location information view model.
        /// </summary>
        /// <value>The location information view model.</value>
        public LoginAccountUserInfoViewModel LocationInfoViewModel { get; set; }

        /// <summary>
        /// Gets or sets the time information view model.
        /// </summary>
        /// <value>The time information view model.</value>
        public LoginAccountUserInfoViewModel TimeInfoViewModel { get; set; }

        /// <summary>
        /// Gets or sets the deny button view model.
        /// </summary>
        /// <value>The deny button view model.</value>
        public LoginAccountButtonViewModel DenyButtonViewModel { get; set; }

        /// <summary>
        /// Gets or sets the allow button view model.
        /// </summary>
        /// <value>The allow button view model.</value>
        public LoginAccountButtonViewModel AllowButtonViewModel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is time expired.
        /// </summary>
        /// <value><c>true</c> if this instance is time expired; otherwise, <c>false</c>.</value>
        public bool IsTimeExpired
        {
            get => isTimeExpired;
            // SetProperty raises the change notification for bindings, such as the expired
            // overlay.
            set => SetProperty(ref isTimeExpired, value);
        }

        public IMvxCommand CloseCommand { get; }

        /// <summary>
        /// Static, so it is shared by every instance and stays completed once set unless a new
        /// source is assigned.
        /// </summary>
        public static TaskCompletionSource<bool> ViewAppearedTaskCompletionSource { get; set; } =
            new TaskCompletionSource<bool>();

        #endregion

        #region Private

        private void Close()
        {
            // The task returned by OnBackPressed is not awaited here.
            OnBackPressed();
        }


        /// <summary>
        /// Denies the asynchronous.
        /// </summary>
        private async Task DenyAsync()
        {
            var config = new ActionSheetConfig();
            ActionSheetOption ignoreItem = new ActionSheetOption(Lang.LoginRequestIgnore);
            ActionSheetOption wrongPersonItem = new ActionSheetOption(Lang.LoginRequestWrongPerson);
            ActionSheetOption actionSheetOption = new ActionSheetOption(Lang.Cancel);
            config.Add(ignoreItem);
            config.Add(wrongPersonItem);
            config.SetCancel(actionSheetOption);

            // The result is compared by reference with the option instances created above.
            var result = await promptService.ShowActionSheetAsync(config);
            if (result == ignoreItem)
            {
                await SendResponseWithLoadingAsync(new AuthAnswer(AuthAnswer.Answer.Deny));
                return;
            }

            if (result == wrongPersonItem)
            {
                await SendResponseWithLoadingAsync(new AuthAnswer(AuthAnswer.Answer.Fraud));
                return;
            }

            // Reached on Cancel or any other result: nothing is sent and the page stays open.
            Analytics.TrackEvent("Cancel Deny Dialog.");
        }

        /// <summary>
        /// Allows the asynchronous.
        /// </summary>
        private async Task AllowAsync()
        {
            await SendResponseWithLoadingAsync(new AuthAnswer(AuthAnswer.Answer.Allow));
        }

        /// <summary>
        /// Sends the response with loading asynchronous.
        /// </summary>
        /// <param name="answer">The answer.</param>
        private async Task SendResponseWithLoadingAsync(AuthAnswer answer)
        {
            // The loading indicator is disposed when the method exits, including on early returns
            // and exceptions.
            using var disposable = promptService.ShowDisposableLoading(Lang.Loading);
            // The allow flag is sent as the bool's string form, together with the reason, auth id,
            // home realm and account hash from the request.
            var response = await model.SendResponseAsync(answer.Allowed.ToString(), answer.Reason, requestorAuth.Auth.AuthId,
                requestorAuth.Auth.HomeRealm, requestorAuth.RequestorInfoModel.AccontHash);

            // Success needs both the Success flag and 204 NoContent; for example, a 200 OK
            // response takes the failure branch and shows the service-unavailable alert.
            if (!response.Success || response.StatusCode != HttpStatusCode.NoContent)
            {
                // 404 or 403 means the request can no longer be answered: the user is told, the
                // auth id is stored as forbidden, and the page closes.
                if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    await promptService.ShowAlertDialogAsync(new AlertConfig(message: Lang.AlreadyActivatedSerial));

                    // The home realm service is resolved from the container at this point rather
                    // than injected.
                    Mvx.IoCProvider.Resolve<IHomeRealmDbService>()
                        .Insert(new DbForbiddenAuthorizations(requestorAuth.Auth.AuthId));
                    await OnBackPressed();
                }
                else
                {
                    // This alert is not awaited and the page stays open, so the user can tap Allow
                    // or Deny again.
                    promptService.ShowAlertDialog(new AlertConfig(message: Lang.ServiceUnavailableError));
                }

                return;
            }

            // process dirty token
            var dirtyToken = pushDataStorage.DirtyTokenId;
            // An empty or null dirty token id means there is no pending token to settle.
            if (!string.IsNullOrEmpty(dirtyToken))
            {
                // Only an Allow answer marks the token approved; Deny and Fraud answers just clear
                // it.
                if (answer.Allowed)
                {
                    tokenService.MarkTokenApproved(dirtyToken);
                }
                // Clearing the stored id keeps a later response from processing the same token
                // again.
                pushDataStorage.DirtyTokenId = string.Empty;
            }

            // close page after successful request
            await OnBackPressed();
        }
        #endregion

        #region Nested

        /// <summary>
        /// Parameter passed to the login account view model.
        /// </summary>
        public class LoginAccountParameter : DefaultViewModelParameter
        {
            /// <summary>
            /// Gets or sets the requestor authentication.
            /// </summary>
            public RequestorAuth RequestorAuth { get; set; }
        }

        #endregion
    }
}
