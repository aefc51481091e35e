/*
 * Builds a simple alert that has one positive button, which calls the config's OnAction when
 * pressed. The back key and outside taps don't dismiss it, so it closes through that button.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Droid.Services.Prompt.Builders
{
    public class AlerDialogBuilder : IAlerDialogBuilder<AlertConfig>
    {
        public Android.App.Dialog Build(AppCompatActivity activity, AlertConfig config)
        {
            return new AlertDialog.Builder(activity)
                    .SetCancelable(false)
                    .SetMessage(config.Message)
                    .SetTitle(config.Title)
                    .SetPositiveButton(config.OkText, (o, e) => config.OnAction?.Invoke()).Create();
        }
    }
}
