/*
 * Builds a yes/no dialog that reports the user's choice through config.OnAction. The OK button
 * passes true and the cancel button passes false. The back key and outside taps don't dismiss it.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Droid.Services.Prompt.Builders
{
    public class ConfirmDialogBuilder : IAlerDialogBuilder<ConfirmConfig>
    {
        public Android.App.Dialog Build(AppCompatActivity activity, ConfirmConfig config)
        {
            return new AlertDialog.Builder(activity)
                    .SetCancelable(false)
                    .SetMessage(config.Message)
                    .SetTitle(config.Title)
                    .SetPositiveButton(config.OkText, (s, a) => config.OnAction(true))
                    .SetNegativeButton(config.CancelText, (s, a) => config.OnAction(false))
                    .Create();
        }
    }
}
