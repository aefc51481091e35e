/*
 * Shows a caption above a list of account types and passes the chosen item to the view model.
 * GetFragmentView builds a relative layout holding the label and a RecyclerViewX, wires a
 * SelectAccountTypeAdapter to the list, then lays out and styles the children through
 * InitializeConstraints. OnBindViewModel binds the caption text, the list items and the selection
 * command. Its targets are the label and adapter fields that GetFragmentView assigns.
 */
using Pridavex.Core.Resources.Styles;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;
using AndroidX.RecyclerView.Widget;

using EasyLayout.Droid;

using Android.Views;
using Android.Widget;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pridavex.Views;
using Android.Graphics;
using Pridavex.Droid.Infrastructure.Extensions;

namespace Pridavex.Droid.Views.SelectAccountType
{
    [MvxFragmentPresentationAttributeX(typeof(RootNavigationViewModel), Resource.Id.content_frame, true)]
    public class SelectAccountTypeView : BaseFragment<SelectAccountTypeViewModel>
    {
        private RecyclerViewX tableView;
        private SelectAccountTypeAdapter tableViewSource;
        private TextViewX topLabel;

        #region View

        public SelectAccountTypeView() : base()
        {
            MenuId = Resource.Menu.menu_add_account;
        }

        public override View GetFragmentView()
        {
            var rootLayout = new RelativeLayoutX(Context)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };

            topLabel = new TextViewX(Context)
            {
                TextAlignment = TextAlignment.Center
            };
            topLabel.SetTextColor(ColorGuide.Black.ToAndroidColor());
            // The size is set here in density-independent pixels. ApplyStyles later assigns
            // TopLabelStyle, which carries the same black color and size 16.
            topLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            rootLayout.AddView(topLabel);

            var layoutManager = new LinearLayoutManager(Context);
            // The divider follows the layout manager's orientation, so rows are separated along
            // the direction they are stacked.
            var divider = new DividerItemDecoration(Context, layoutManager.Orientation);

            tableView = new RecyclerViewX(Context)
            {
                Id = View.GenerateViewId()
            };

            tableView.SetLayoutManager(layoutManager);
            tableView.AddItemDecoration(divider);

            // The adapter's constructor also sets the list's item template to
            // select_account_listitem, so every row inflates that layout.
            tableViewSource = new SelectAccountTypeAdapter((IMvxAndroidBindingContext)BindingContext, tableView);

            tableView.Adapter = tableViewSource;
            // Tells the list that its own size does not change with its content, so item changes
            // don't force it to be measured again.
            tableView.HasFixedSize = true;

            rootLayout.AddView(tableView);


            InitializeConstraints(rootLayout);

            return rootLayout;
        }
        #endregion

        #region Constraints

        private void InitializeConstraints(RelativeLayoutX root)
        {
            // The label is inset 10 from the top and from both sides. The list starts 10 below the
            // label and fills the rest of the root from edge to edge.
            int padding = 10;

            root.ConstrainLayout(() =>

            topLabel.Frame.Top == root.Frame.Top + padding &&
            topLabel.Frame.Left == root.Frame.Left + padding &&
            topLabel.Frame.Right == root.Frame.Right - padding &&

            tableView.Frame.Top == topLabel.Frame.Bottom + padding &&
            tableView.Frame.Left == root.Frame.Left &&
            tableView.Frame.Right == root.Frame.Right &&
            tableView.Frame.Bottom == root.Frame.Bottom
            );

            ApplyStyles();
        }

        private void ApplyStyles()
        {
            topLabel.Style = TopLabelStyle;
        }

        #endregion

        #region Bindings

        protected override void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseFragment<SelectAccountTypeViewModel>, SelectAccountTypeViewModel> bindingSet)
        {
            bindingSet.Bind(topLabel).To(m => m.TopLabelString);

            // Tapping a row runs SelectCommand with the selected item, while Source supplies the
            // rows.
            bindingSet.Bind(tableViewSource).For(p => p.SelectionChangedCommand).To(m => m.SelectCommand);

            bindingSet.Bind(tableViewSource).For(p => p.ItemsSource).To(m => m.Source);

        }

        #endregion

        #region Styles
        
        private static XStyle TopLabelStyle { get; } = new XStyle()
        {
            Text = ColorGuide.Black,
            Size = 16
        };

        #endregion
    }
}
