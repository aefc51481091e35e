/*
 * A dialog fragment that builds a confirm dialog from its ConfirmConfig with the confirm builder.
 * The host activity must be an AppCompatActivity, or the cast throws.
 */
using Android.App;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService.Configs;
using Pridavex.Droid.Services.Prompt.Builders;

namespace Pridavex.Droid.Views.Dialogs
{
    public class ConfirmAppCompatDialogFragment : BaseAppCompatDialogFragment<ConfirmConfig>
    {
        protected override Dialog CreateDialog(ConfirmConfig config)
            => new ConfirmDialogBuilder().Build((AppCompatActivity)Activity, config);
    }
}
