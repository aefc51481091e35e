namespace Pridavex.Core.Services.PromptService
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Pridavex.Core.Services.PromptService.Configs;

    /// <summary>
    /// Prompt service interface.
    /// </summary>
    public interface IPromptService
    {
        /// <summary>
        /// Shows the toast.
        /// </summary>
        /// <param name="config">The config.</param>
        IDisposable ShowToast(ToastConfig config);

        /// <summary>
        /// Shows the toast synchronous.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="duration">The duration.</param>
        IDisposable ShowToast(string message, TimeSpan? duration = default);

        /// <summary>
        /// Shows the alert dialog.
        /// </summary>
        /// <param name="config">The config.</param>
        IDisposable ShowAlertDialog(AlertConfig config);

        /// <summary>
        /// Shows the alert dialog asynchronous.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttonText">The button text.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task ShowAlertDialogAsync(string message, string title, string buttonText,
            CancellationToken? cancellationToken = default);

        /// <summary>
        /// Shows the alert dialog asynchronous.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task ShowAlertDialogAsync(AlertConfig config, CancellationToken? cancellationToken = default);

        /// <summary>
        /// Shows the confirm dialog.
        /// </summary>
        /// <param name="config">The config.</param>
        IDisposable ShowConfirmDialog(ConfirmConfig config);

        /// <summary>
        /// Shows the confirm dialog async.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttonTextOk">The button text ok.</param>
        /// <param name="buttonTextCancel">The button text cancel.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<bool> ShowConfirmDialogAsync(string message, string title, string buttonTextOk,
            string buttonTextCancel, CancellationToken? cancellationToken = default);

        /// <summary>
        /// Shows the confirm dialog async.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<bool> ShowConfirmDialogAsync(ConfirmConfig config, CancellationToken? cancellationToken = default);

        /// <summary>
        /// Shows the progress.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        void ShowLoading(string message, string? title = null);

        /// <summary>
        /// Hides the progress.
        /// </summary>
        void HideLoading();

        /// <summary>
        /// Shows the disposable progress.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="onCanceled">The on canceled.</param>
        /// <param name="cancelText">The cancel text.</param>
        IDisposable ShowDisposableLoading(string message, string? title = null, Action? onCanceled = null,
            string? cancelText = null);

        /// <summary>
        /// Creates and displays a progress dialog using the specified configuration options.
        /// </summary>
        /// <param name="config">The configuration settings to apply to the progress dialog.</param>
        /// <returns>An IDisposable instance that controls the lifetime of the progress dialog.</returns>
        IDisposable ShowDisposableLoading(ProgressDialogConfig config);

        /// <summary>
        /// Shows the action sheet asynchronous.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<ActionSheetOption> ShowActionSheetAsync(ActionSheetConfig config, CancellationToken? cancellationToken = default);
    }
}
