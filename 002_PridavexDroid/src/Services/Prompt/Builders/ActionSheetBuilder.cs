/*
 * Builds the Android alert dialog for an action sheet from an ActionSheetConfig. The title is set,
 * then the options are shown in one of two ways. If the sheet or any option has an icon, a custom
 * list adapter draws the rows; otherwise the rows are plain option texts. Either way, taps go to
 * the listener passed in to the constructor.
 */
using System.Linq;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.Services.PromptService.Configs;

namespace Pridavex.Droid.Services.Prompt.Builders
{
    public class ActionSheetBuilder : IAlerDialogBuilder<ActionSheetConfig>
    {
        /// <summary>
        /// Receives every row tap from the built dialog, with the index of the tapped row.
        /// </summary>
        private readonly IDialogInterfaceOnClickListener listener;

        public ActionSheetBuilder(IDialogInterfaceOnClickListener listener)
        {
            this.listener = listener;
        }

        public Android.App.Dialog Build(AppCompatActivity activity, ActionSheetConfig config)
        {

            var builder = new AlertDialog.Builder(activity);
            builder.SetTitle(config.Title);

            // One icon is enough to switch the whole sheet to the adapter path. For example, two
            // options where only the second has an icon still go through the adapter.
            if (config.ItemIcon is not null || config.Options.Any(x => x.ItemIcon is not null))
            {
                var adapter = new ActionSheetListAdapter(activity,
                        Android.Resource.Layout.SelectDialogItem,
                        Android.Resource.Id.Text1,
                        config);
                builder.SetAdapter(adapter, listener);
            }
            else
            {
                // Rows keep the order of config.Options, so a tapped index maps back to the option
                // at that position.
                var items = config.Options.Select(x => x.Text).ToArray();
                builder.SetItems(items, listener);
            }

            var _ = config.Destructive;
            var __ = config.Cancel;

            return builder.Create();
        }

    }
}
