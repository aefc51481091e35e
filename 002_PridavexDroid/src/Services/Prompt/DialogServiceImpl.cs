/*
 * Shows action sheets, alerts, confirms and loading dialogs as dialog fragments on whichever
 * activity the injected function returns as the top one, and only an AppCompatActivity is
 * accepted. The alert, confirm and loading dialogs go through the generic Show. That method
 * creates the fragment, hands it the config on the UI thread and returns a disposable that
 * dismisses it. The async methods sit on top of the sync ones. They install an OnAction that
 * completes a TaskCompletionSource, and they let a cancellation token dismiss the dialog and
 * cancel the task. The field loadingDialog is the one slot that ShowLoading and HideLoading share.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Droid.Infrastructure.Extensions;
using Pridavex.Droid.Views.Dialogs;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Pridavex.Droid.Services.Prompt
{
    public class DialogServiceImpl : IDialogService
    {
        /// <summary>
        /// Every fragment shown by this class uses this same fragment-manager tag.
        /// </summary>
        private const string Tag = nameof(DialogServiceImpl);
        private const string ActionShouldBeNull = "OnAction should not be set as async will not use it";
        private const string NotImpolementedDescription = "Service supports only AppCompatActivity for the moment";

        /// <summary>
        /// Called anew for each dialog, so each dialog attaches to the activity on top at that
        /// moment.
        /// </summary>
        private readonly Func<Activity> topActivityFunc;

        /// <summary>
        /// Only ShowLoading and HideLoading use this; the disposables from
        /// ShowDisposableLoadingDialog are never stored here.
        /// </summary>
        private IDisposable loadingDialog;

        public DialogServiceImpl(Func<Activity> getTopActivity)
        {
            topActivityFunc = getTopActivity;
        }

        public Task<ActionSheetOption> ShowActionSheetAsync(ActionSheetConfig config, CancellationToken? token = null)
        {
            var activity = topActivityFunc();
            var compatActivity = activity as AppCompatActivity;
            if (activity == null) return null;
            // The fragments need SupportFragmentManager, so an activity of any other type is
            // rejected.
            if (compatActivity == null) throw new NotImplementedException(NotImpolementedDescription);

            var tcs = new TaskCompletionSource<ActionSheetOption>();
            var dialog = ShowActionSheetDialog(compatActivity, config, tcs);
            // The registration lasts until the sheet's task ends, so cancelling the token while the
            // sheet is open dismisses it and cancels the task.
            var registration = token?.Register(() => Cancel(dialog, tcs));
            // The registration is released once the task ends in any way, so a later cancel of the
            // token no longer reaches a sheet that is already gone.
            tcs.Task.ContinueWith(_ => registration?.Dispose(), TaskScheduler.Default);
            return tcs.Task;
        }

        private IDisposable ShowActionSheetDialog(AppCompatActivity activity,
                                                   ActionSheetConfig config,
                                                   TaskCompletionSource<ActionSheetOption> tcs)
        {
            // Apart from Cancel, the fragment holds the only reference to tcs, so the sheet's
            // result reaches the task through it.
            var fragment = new ActionSheetAppCompatDialogFragment
            {
                Tcs = tcs,
                DialogConfiguration = config
            };
            // Unlike Show, this call is not posted to the UI thread.
            fragment.Show(activity.SupportFragmentManager, Tag);

            return new DisposableAction(() => fragment.Dismiss());
        }

        public IDisposable ShowAlertDialog(AlertConfig config)
        {
            var activity = topActivityFunc();
            _ = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity == null) return null;
            var appCompatActivity = activity as AppCompatActivity;
            if (appCompatActivity != null) return Show<AlertAppCompatDialogFragment, AlertConfig>(appCompatActivity, config);
            throw new NotImplementedException(NotImpolementedDescription);
        }

        public Task ShowAlertDialogAsync(string message, string title, string okText, CancellationToken? token = null)
        {
            var config = new AlertConfig(title, message) { OkText = okText };
            return ShowAlertDialogAsync(config, token);
        }

        public async Task ShowAlertDialogAsync(AlertConfig config, CancellationToken? token = null)
        {
            // The async form takes over OnAction for its own callback, so a callback the caller
            // set would be overwritten; hence it must be null.
            if (config.OnAction != null) throw new ArgumentException(ActionShouldBeNull);
            var tcs = new TaskCompletionSource<object>();
            // TrySetResult lets a button press after a cancel pass silently instead of throwing.
            config.OnAction = () => tcs.TrySetResult(null);
            var disposableDialog = ShowAlertDialog(config);
            // Without a top activity nothing is shown, and the task completes at once.
            if (disposableDialog == null) return;
            // The registration lives until the await ends. A cancel dismisses the dialog and makes
            // the await throw TaskCanceledException.
            using (token?.Register(() => Cancel(disposableDialog, tcs))) await tcs.Task;
        }

        public IDisposable ShowConfirmDialog(ConfirmConfig config)
        {
            var activity = topActivityFunc();
            if (activity == null) return null;
            var appCompatActivity = activity as AppCompatActivity;
            if (appCompatActivity != null) return Show<ConfirmAppCompatDialogFragment, ConfirmConfig>(appCompatActivity, config);
            throw new NotImplementedException("Currently service supports only AppCompatActivity");
        }

        public Task<bool> ShowConfirmDialogAsync(string message, string title, string okText, string cancelText, CancellationToken? token = null)
        {
            var config = new ConfirmConfig()
                         .SetMessage(message)
                         .SetTitle(title)
                         .SetOkText(okText)
                         .SetCancelText(cancelText);

            return ShowConfirmDialogAsync(config, token);
        }

        public async Task<bool> ShowConfirmDialogAsync(ConfirmConfig config, CancellationToken? token = null)
        {
            if (config.OnAction != null) throw new ArgumentException(ActionShouldBeNull);
            var tcs = new TaskCompletionSource<bool>();
            // OK completes the task with true and cancel completes it with false.
            config.OnAction = x => tcs.TrySetResult(x);
            // As with the alert, without a top activity nothing is shown and the task completes at
            // once, with false as if the negative button had been pressed.
            var disposableDialog = ShowConfirmDialog(config);
            if (disposableDialog == null) return false;
            // As with the alert, the registration is disposed after the answer or the cancel.
            using (token?.Register(() => Cancel(disposableDialog, tcs)))
                return await tcs.Task;
        }

        public void ShowLoading(string message, string title = null)
        {
            // Only one tracked loading dialog exists, so showing a second one closes the first
            // before replacing it.
            if (loadingDialog != null) HideLoading();
            loadingDialog = ShowDisposableLoadingDialog(message, title, null, null);
        }

        public void HideLoading()
        {
            loadingDialog?.Dispose();
            // Cleared so that a second HideLoading does nothing.
            loadingDialog = null;
        }

        public IDisposable ShowDisposableLoadingDialog(string message,
                                                       string title,
                                                       Action onCancel = null,
                                                       string cancelText = "")
        {
            // A null onCancel is passed through unchanged.
            var config = new ProgressDialogConfig()
                .SetMessage(message)
                .SetTitle(title)
                .SetCancel(cancelText, onCancel);

            return ShowDisposableLoadingDialog(config);
        }

        public IDisposable ShowDisposableLoadingDialog(ProgressDialogConfig config)
        {
            var activity = topActivityFunc();
            if (activity == null) return null;
            var appCompatActivity = activity as AppCompatActivity;
            if (appCompatActivity != null)
                return Show<LoadingDialogFragment, ProgressDialogConfig>(
                        appCompatActivity, config);

            throw new NotImplementedException("Currently service supports only AppCompatActivity");
        }


        /// <summary>
        /// The fragment is created on the calling thread through its parameterless constructor.
        /// Setting its config and showing it are posted to the UI thread through SafeRunOnUiThread.
        /// The method is virtual, so a subclass can change how fragments are shown.
        /// </summary>
        protected virtual IDisposable Show<TFragment, TConfig>(AppCompatActivity activity, TConfig config) where TFragment : BaseAppCompatDialogFragment<TConfig>
                                                                                                                where TConfig : class, new()
        {
            var fragment = (TFragment)Activator.CreateInstance(typeof(TFragment));
            activity?.SafeRunOnUiThread(() =>
                                        {
                                            // The generic constraint guarantees this cast
                                            // succeeds.
                                            var cast = fragment as BaseAppCompatDialogFragment<TConfig>;
                                            cast.DialogConfiguration = config;
                                            fragment.Show(activity.SupportFragmentManager, Tag);
                                        });

            // Dismissed on the UI thread too, so a dispose from another thread comes after the
            // show queued above.
            return new DisposableAction(() => activity.SafeRunOnUiThread(fragment.Dismiss));
        }

        /// <summary>
        /// The dialog is dismissed first, then the task is canceled. TrySetCanceled leaves a task
        /// that has already completed as it is, so a cancel after an answer only dismisses.
        /// </summary>
        private static void Cancel<TResult>(IDisposable disposableDialog, in TaskCompletionSource<TResult> tcs)
        {
            disposableDialog?.Dispose();
            tcs?.TrySetCanceled();
        }
    }
}
