using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Pridavex.Droid.Views.Dialogs
{
    /// <summary>
    /// A dialog fragment built from its configuration; one re-created without a configuration
    /// dismisses itself.
    /// </summary>
    public abstract class BaseAppCompatDialogFragment<TConfig> : AppCompatDialogFragment where TConfig : class
    {
        public TConfig DialogConfiguration { get; set; }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (DialogConfiguration == null)
            {
                ShowsDialog = false;
                Dismiss();
                return null;
            }

            return CreateDialog(DialogConfiguration);
        }

        protected abstract Dialog CreateDialog(TConfig config);
    }
}
