/*
 * Drives a QR scanning screen. On each appearance it checks camera permission, asking only once,
 * and sets Scanning when access is granted. The view reports decoded codes through ProcessBarcode,
 * which starts ParseTokenAsync without awaiting it. A parsed token that needs push registration
 * goes through a network check and registration, and the results are stored in Parameter before
 * the screen closes. A failure shows an alert and turns scanning back on, and ViewDestroy cancels
 * CloseCompletionSource if it is still pending.
 */
namespace Pridavex.Core.ViewModels;

using System;
using System.Threading.Tasks;
using Pridavex.Core.ApiModels;
using Pridavex.Core.Entity;
using Pridavex.Core.Enums;
using Pridavex.Core.Helpers;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Common.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Core.ViewModels.AddAccount;
using Pridavex.Core.ViewModels.Main;
using Microsoft.Maui.ApplicationModel;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;

public class QRScanViewModel : BaseViewModel<QRScanViewModel.ScanResultParameter>, IScannerViewModel
{
    private readonly ITokenService tokenService;
    private readonly IPromptService promptService;
    private readonly IPushService pushService;

    private IMvxCommand addAccountCommand;

    private bool scanning;
    /// <summary>
    /// Set while a code is being processed so that a second barcode arriving meanwhile is dropped
    /// rather than parsed twice.
    /// </summary>
    private bool parsingToken;
    private bool permissionsGranted;
    /// <summary>
    /// Set after the first request, so later appearances only read the status and go straight to
    /// the settings prompt.
    /// </summary>
    private bool permissionsAsked;

    public TaskCompletionSource<object> CloseCompletionSource { get; set; }

    /// <summary>
    /// TryRegisterAndRedirect writes the scanned token and its registration info into this object
    /// before closing the screen.
    /// </summary>
    public class ScanResultParameter
    {
        public ScanResultParameter()
        {
        }

        public ScanResultParameter(Token token, GCMInfoModel gcmInfoModel)
        {
            Token = token;
            GcmInfoModel = gcmInfoModel;
        }

        public Token Token { get; set; }

        public GCMInfoModel GcmInfoModel { get; set; }
    }

    public QRScanViewModel(ITokenService tokenService, IPromptService promptService, IPushService pushService)
    {
        DisplayTitle = Lang.AddAccount;
        this.tokenService = tokenService;
        this.promptService = promptService;
        this.pushService = pushService;

        CloseCompletionSource = new TaskCompletionSource<object>();
    }

    public override async void ViewAppeared()
    {
        base.ViewAppeared();

        await CheckPermissions();
    }

    public override void ViewDestroy(bool viewFinishing = true)
    {
        Scanning = false;

        // Cancels only when the view is finishing and the source is non-null and still pending.
        if (viewFinishing && CloseCompletionSource is { Task: { IsCompleted: false, IsFaulted: false } })
        {
            CloseCompletionSource?.TrySetCanceled();
        }

        base.ViewDestroy(viewFinishing);
    }

    public IMvxCommand AddAccountCommand
    {
        get => addAccountCommand ??= new MvxAsyncCommand(async () =>
        {
            var parameter = new DefaultViewModelParameter();
            // Stores this instance in the navigation cache under the key "QRScanViewModel" before
            // the account-type screen opens.
            MvxNavigationCache.AddValue(nameof(QRScanViewModel), this);
            await NavigationService.Navigate<SelectAccountTypeViewModel, DefaultViewModelParameter>(parameter);
        });
    }

    public bool Scanning
    {
        get => scanning;
        set => SetProperty(ref scanning, value);
    }

    public bool PermissionsGranted
    {
        get => permissionsGranted;
        set => SetProperty(ref permissionsGranted, value);
    }

    public async Task CheckPermissions()
    {
        var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();

        // If camera access is not granted and no request has been made yet, this requests camera
        // access and then storage-write access. The storage result is ignored.
        if (cameraStatus != PermissionStatus.Granted && !permissionsAsked)
        {
            permissionsAsked = true;
            cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            await Permissions.RequestAsync<Permissions.StorageWrite>();
        }

        // Only the camera status decides. When it is denied, a confirm dialog offers to open the
        // app's settings page on the main thread.
        PermissionsGranted = cameraStatus == PermissionStatus.Granted;
        if (PermissionsGranted)
        {
            Scanning = true;
        }
        else
        {
            bool needToOpenSettings = await promptService.ShowConfirmDialogAsync(Lang.YouNeedToGivePermissions, Lang.AccessDenied, Lang.Settings, Lang.Cancel);
            if (needToOpenSettings)
            {
                MainThread.BeginInvokeOnMainThread(Microsoft.Maui.ApplicationModel.AppInfo.ShowSettingsUI);
            }
        }
    }

    public void ProcessBarcode(string code)
    {
        // Fire-and-forget so the scanner callback returns at once. The parsingToken flag then
        // drops codes that arrive while this one is being processed.
        TaskHelper.RunNotAwaited(ParseTokenAsync(code));
    }

    public async Task ParseTokenAsync(string code)
    {
        if (parsingToken)
        {
            return;
        }

        parsingToken = true;
        // Stops scanning while the code is processed. The finally block later restores it from
        // openScanner.
        Scanning = false;

        bool openScanner = false;

        var loadingSub = promptService.ShowDisposableLoading(Lang.ProcessingBarcode);
        try
        {
            // Sets the push service's shared static state before the code is parsed.
            BasePushService.PushProcessingState = BasePushService.ProcessingState.StartQrCodeProcessing;
            var response = tokenService.ScanCode(code, AccountType.Unspecified);

            if (response.Success)
            {
                var newToken = response.Result;

                if (newToken.IsNeedToRegisterForPushNotification)
                {
                    var registerResult = await TryRegisterAndRedirect(newToken).ConfigureAwait(false);
                    // Scanning reopens only when registration fails. On success the screen has
                    // already been closed.
                    openScanner = !registerResult;
                }
                else
                {
                    // A token that needs no push registration closes the screen at once, and
                    // openScanner stays false.
                    await NavigationService.Close(this).ConfigureAwait(false);
                }
            }
            else
            {
                await promptService.ShowAlertDialogAsync(response.FailResult);
                openScanner = true;
            }
        }
        catch
        {
            // A failure reopens the scanner, as a refused code does.
            openScanner = true;
            throw;
        }
        finally
        {
            // Disposing the subscription hides the loading prompt even if scanning or navigation
            // throws; the flags are reset then too.
            loadingSub?.Dispose();
            Scanning = openScanner;
            parsingToken = false;
        }
    }

    private async Task<bool> TryRegisterAndRedirect(Token token)
    {
        // Without a connection, this shows the reachability error and returns false, so the
        // scanner reopens.
        var networkStatus = await ReachabilityService.CheckInternetConnectionStatusAsync().ConfigureAwait(false);
        if (networkStatus != NetworkStatus.Success)
        {
            await promptService.ShowAlertDialogAsync(new AlertConfig(Lang.Error, ReachabilityService.GetErrorMessage(networkStatus)));
            return false;
        }

        var result = await pushService.GetGcmRegistrationInfoAsync(token).ConfigureAwait(false);
        if (result.Success)
        {
            var gcmInfoModel = result.Result;
            // Results are written only when a parameter was passed in. The screen closes either
            // way.
            if (Parameter != null)
            {
                Parameter.Token = token;
                Parameter.GcmInfoModel = gcmInfoModel;
            }

            await NavigationService.Close(this).ConfigureAwait(false);
        }
        else
        {
            var error = result.FailResult;
            // For example, a 404 response shows the QR-code-expired text instead of the server's
            // failure text. Any other status keeps FailResult.
            if (result.StatusCode is System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.InternalServerError)
            {
                error = Lang.QRCodeExpired;
            }

            await promptService.ShowAlertDialogAsync(new AlertConfig(Lang.Error, error));
            return false;
        }

        return true;
    }
}
