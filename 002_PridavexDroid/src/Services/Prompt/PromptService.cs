/*
 * Exposes the app's prompt features as a single IPromptService. Toasts go to the injected
 * IToastService and every dialog, loading and action-sheet call goes to the injected
 * IDialogService. Each method passes its arguments on unchanged and returns the delegate's result,
 * so null returns, exceptions and cancellation behave exactly as the services that do the work
 * define them. The class keeps no state of its own beyond those two references.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Droid.Services.Prompt
{
    public class PromptService : IPromptService
    {
        private readonly IToastService toastService;
        private readonly IDialogService dialogService;

        public PromptService(IToastService toastService,
                             IDialogService dialogService)
        {
            this.toastService = toastService;
            this.dialogService = dialogService;
        }

        public IDisposable ShowToast(ToastConfig config)
        {
            // Forwards the config as given, including its ToastStyle.
            return toastService.Show(config);
        }

        /// <summary>
        /// Without a duration the toast uses the ToastConfig default.
        /// </summary>
        public IDisposable ShowToast(string message, TimeSpan? duration = null)
        {
            var config = new ToastConfig(message);
            // The pattern unwraps the nullable, so only a duration that was actually supplied
            // overrides the config's value.
            if (duration is { } length) config.Duration = length;
            return toastService.Show(config);
        }
        public IDisposable ShowAlertDialog(AlertConfig config)
        {
            // When the dialog service is DialogServiceImpl, the result is null if there is no top
            // activity.
            return dialogService.ShowAlertDialog(config);
        }

        public Task ShowAlertDialogAsync(string message, string title, string okText, CancellationToken? token = null)
        {
            // The message, title and OK text are turned into an AlertConfig by the dialog service.
            return dialogService.ShowAlertDialogAsync(message, title, okText, token);
        }

        public Task ShowAlertDialogAsync(AlertConfig config, CancellationToken? token = null)
        {
            return dialogService.ShowAlertDialogAsync(config, token);
        }

        public IDisposable ShowConfirmDialog(ConfirmConfig config)
        {
            return dialogService.ShowConfirmDialog(config);
        }

        public Task<bool> ShowConfirmDialogAsync(string message, string title, string okText, string cancelText, CancellationToken? token = null)
        {
            return dialogService.ShowConfirmDialogAsync(message, title, okText, cancelText, token);
        }

        public Task<bool> ShowConfirmDialogAsync(ConfirmConfig config, CancellationToken? token = null)
        {
            // The token dismisses the dialog and cancels the task when DialogServiceImpl handles
            // it.
            return dialogService.ShowConfirmDialogAsync(config, token);
        }

        public void ShowLoading(string message, string title = null)
        {
            // With DialogServiceImpl, this replaces any loading dialog shown earlier by this
            // method.
            dialogService.ShowLoading(message, title);
        }

        public void HideLoading()
        {
            // With DialogServiceImpl, this closes only the dialog opened by ShowLoading, not ones
            // from ShowDisposableLoading.
            dialogService.HideLoading();
        }

        public IDisposable ShowDisposableLoading(string message,
                                                string title = null,
                                                Action onCancel = null,
                                                string cancelText = "")
        {
            // The caller owns the returned disposable and closes the dialog by disposing it.
            return dialogService.ShowDisposableLoadingDialog(message, title, onCancel, cancelText);
        }

        public IDisposable ShowDisposableLoading(ProgressDialogConfig config)
        {
            return dialogService.ShowDisposableLoadingDialog(config);
        }

        public Task<ActionSheetOption> ShowActionSheetAsync(ActionSheetConfig config, CancellationToken? token = null)
        {
            // The returned task carries the chosen option.
            return dialogService.ShowActionSheetAsync(config, token);
        }
    }
}
