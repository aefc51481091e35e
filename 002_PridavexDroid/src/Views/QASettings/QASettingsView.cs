/*
 * Builds the fragment's view in code: a vertical LinearLayout with one ButtonX per entry of
 * ViewModel.Source. Source is read once while building and is not bound, so entries added to it
 * later get no button.
 */
using Android.Views;
using Android.Widget;
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using Pridavex.Views;

namespace Pridavex.Droid.Views.QASettings
{
    /// <summary>
    /// One button per QA setting; a tap runs the setting through the view model's item command.
    /// </summary>
    [MvxFragmentPresentationAttributeX(typeof(RootNavigationViewModel), Resource.Id.content_frame, true)]
    public class QASettingsView : BaseFragment<QASettingsViewModel>
    {
        public override View GetFragmentView()
        {
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };

            foreach (var item in ViewModel.Source)
            {
                var button = new ButtonX(Context) { Text = item.Title, Style = StyleGuide.PrimaryButtonStyle };
                // Each foreach iteration has its own item variable, so every lambda passes its own
                // entry rather than the last one.
                button.Click += (sender, args) => ViewModel.ItemCommand.Execute(item);
                root.AddView(button);
            }

            return root;
        }
    }
}
