/*
 * Builds an Android Dialog for an activity from a config. Because TConfig is contravariant, a
 * builder for a base config type can serve derived configs.
 */
using Android.App;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Droid.Services.Prompt.Builders
{
    public interface IAlerDialogBuilder<in TConfig>
    {        
        Dialog Build(AppCompatActivity activity, TConfig config);
    }
}
