using Android.App;
using Pridavex.Core.Services.PromptService.Configs;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Pridavex.Droid.Views.Dialogs
{
    /// <summary>
    /// Shows the title and message of a running operation, with a cancel button only when a cancel
    /// text is given.
    /// </summary>
    public class LoadingDialogFragment : BaseAppCompatDialogFragment<ProgressDialogConfig>
    {
        protected override Dialog CreateDialog(ProgressDialogConfig config)
        {
            var builder = new AlertDialog.Builder(Activity)
                .SetCancelable(false)
                .SetTitle(config.Title)
                .SetMessage(config.Message);

            if (!string.IsNullOrEmpty(config.CancelText))
                builder.SetNegativeButton(config.CancelText, (o, e) => config.OnCancel?.Invoke());

            return builder.Create();
        }
    }
}
