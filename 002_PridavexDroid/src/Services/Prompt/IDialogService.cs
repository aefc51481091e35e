/*
 * Declares the prompt operations: alert and confirm dialogs, loading indicators and action sheets.
 * Most can be driven either by a config object or by plain strings. The non-async show methods
 * return an IDisposable handle. The async ones return tasks that can take an optional cancellation
 * token, with confirm yielding a bool and action sheets yielding the chosen option.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;


namespace Pridavex.Droid.Services.Prompt
{
    public interface IDialogService
    {
        IDisposable ShowAlertDialog(AlertConfig config);
        Task ShowAlertDialogAsync(string message, string title, string okText, CancellationToken? token = null);
        Task ShowAlertDialogAsync(AlertConfig config, CancellationToken? token = null);

        IDisposable ShowConfirmDialog(ConfirmConfig config);
        Task<bool> ShowConfirmDialogAsync(string message, string title, string okText, string cancelText, CancellationToken? token = null);
        Task<bool> ShowConfirmDialogAsync(ConfirmConfig config, CancellationToken? token = null);

        /// <summary>
        /// Loading comes in two forms: ShowLoading paired with HideLoading, or the disposable
        /// variants below that return a handle instead.
        /// </summary>
        void ShowLoading(string message, string title = null);
        void HideLoading();        
        IDisposable ShowDisposableLoadingDialog(string message, string title = null, Action onCancel = null, string cancelText = null);
        IDisposable ShowDisposableLoadingDialog(ProgressDialogConfig config);

        Task<ActionSheetOption> ShowActionSheetAsync(ActionSheetConfig config, CancellationToken? token = null);
    }
}
