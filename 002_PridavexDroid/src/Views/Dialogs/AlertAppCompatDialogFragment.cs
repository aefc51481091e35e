/*
 * A dialog fragment that builds an alert from its AlertConfig with the alert dialog builder. The
 * hosting activity must be an AppCompatActivity, or the cast throws.
 */
using Android.App;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Droid.Services.Prompt.Builders;

namespace Pridavex.Droid.Views.Dialogs
{
    public class AlertAppCompatDialogFragment : BaseAppCompatDialogFragment<AlertConfig>
    {
        protected override Dialog CreateDialog(AlertConfig config)
            => new AlerDialogBuilder().Build((AppCompatActivity)Activity, config);
    }
}
