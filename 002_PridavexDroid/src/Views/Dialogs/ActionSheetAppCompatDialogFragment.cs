/*
 * The builder gets this fragment as its click listener. A click uses its index as a position in
 * Options, and a cancel yields Cancel. TrySetResult lets only the first outcome complete the task;
 * later clicks or cancels are ignored. With Tcs null nothing is completed.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Droid.Services.Prompt.Builders;

namespace Pridavex.Droid.Views.Dialogs
{
    /// <summary>
    /// Completes Tcs with the picked option, or with the sheet's cancel option when the sheet is
    /// cancelled.
    /// </summary>
    public class ActionSheetAppCompatDialogFragment : BaseAppCompatDialogFragment<ActionSheetConfig>, IDialogInterfaceOnClickListener
    {
        public TaskCompletionSource<ActionSheetOption> Tcs { get; set; }

        protected override Dialog CreateDialog(ActionSheetConfig config)
            => new ActionSheetBuilder(this).Build((AppCompatActivity)Activity, config);

        public void OnClick(IDialogInterface dialog, int which)
            => Tcs?.TrySetResult(DialogConfiguration.Options[which]);

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            // Runs after the base cancel handling, so the awaiting caller is resumed last.
            Tcs?.TrySetResult(DialogConfiguration.Cancel);
        }
    }
}
