/*
 * Shared base for the app's activities, tied to an IBaseViewModel. Setting the content view finds
 * an optional toolbar and its title TextView, configures the action bar, and then binds the title
 * to the view model's DisplayTitle. Subclasses add their own bindings to the same set through
 * OnBindViewModel before it is applied. The system back button and the toolbar's home button both
 * go to the view model's OnBackPressed. EnqueueStartup defers app start until global setup has
 * finished.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Pridavex.Core.ViewModels;
using Android.Widget;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Pridavex.Core.Diagnostics;
using Pridavex.Droid.Misc.MvvmCross;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Pridavex.Droid.Views
{
    /// <summary>
    /// Base for all activities in Droid
    /// </summary>
    [Activity(Label = "BaseActivity")]
    public abstract class BaseActivity<TViewModel> : MvxActivity<TViewModel>
        where TViewModel : class, IBaseViewModel
    {
        /// <summary>
        /// Static fields in a generic class exist once per constructed type, so each TViewModel
        /// gets its own logger.
        /// </summary>
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<BaseActivity<TViewModel>>();

        protected BaseActivity() : base()
        {
            LogDebug("Constructed");
        }

		protected Toolbar? Toolbar { get; set; }

		protected TextView? ToolbarTitle { get; set; }

		/// <summary>
		/// The bundle is captured for the deferred task. The task checks IsStarted, so a second
		/// call after the app has started does nothing.
		/// </summary>
		protected void EnqueueStartup(Bundle? bundle)
        {
            LogDebug(nameof(EnqueueStartup));
            GlobalSetupMonitor.Instance.EnqueuePostSetupTask(async () =>
            {
                LogDebug($"{nameof(EnqueueStartup)} - Going to start");
                var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
                if (!appStart.IsStarted)
                {
                    LogDebug($"{nameof(EnqueueStartup)} - About to start");
                    await appStart.StartAsync(bundle);
                    LogDebug($"{nameof(EnqueueStartup)} - Started");
                }
            });
        }

		public override void SetContentView(int layoutResId)
		{
			LogDebug(nameof(SetContentView));
			base.SetContentView(layoutResId);

			// If the layout has no view with id toolbar, both properties become null and DoBind
			// skips the title binding.
			Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			ToolbarTitle = Toolbar?.FindViewById<TextView>(Resource.Id.tbTitle);

			if (Toolbar != null)
			{
				SetupToolbar(Toolbar);
			}

			LogDebug($"{nameof(SetContentView)} - before Bind");			
			DoBind();
			LogDebug($"{nameof(SetContentView)} - Binded");
		}

		/// <summary>
		/// This overload does not look up a toolbar, so Toolbar and ToolbarTitle keep whatever
		/// values they already had.
		/// </summary>
		public override void SetContentView(View? view)
		{
			LogDebug(nameof(SetContentView));
			base.SetContentView(view);

			LogDebug($"{nameof(SetContentView)} - before Bind");
			DoBind();
			LogDebug($"{nameof(SetContentView)} - Binded");
		}

		/// <summary>
		/// The action bar's own title is cleared, so the visible title comes only from tbTitle.
		/// Enabling home-as-up produces the Home item handled in OnOptionsItemSelected.
		/// </summary>
		public void SetupToolbar(Toolbar toolbar)
		{
			Toolbar = toolbar;
			SetSupportActionBar(Toolbar);
			SupportActionBar!.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);
			SupportActionBar.Title = string.Empty;
		}

		#region Bind

		private void DoBind()
        {
            var bindingSet = this.CreateBindingSet<BaseActivity<TViewModel>, TViewModel>();

			if (ToolbarTitle != null)
            {
                bindingSet
                    .Bind(ToolbarTitle)
                    .For(t => t.Text)
                    .To(m => m.DisplayTitle);
            }

            // Subclass bindings join the same set, so one Apply call activates both them and the
            // title binding.
            OnBindViewModel(bindingSet);
            bindingSet.Apply();
		}

        protected virtual void OnBindViewModel(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<BaseActivity<TViewModel>, TViewModel> bindingSet)
        {
        }		
		#endregion

		#region Back

		/// <summary>
		/// The base method is not called, so leaving the screen is left to the view model.
		/// Exceptions from the view model are logged and not rethrown.
		/// </summary>
		public override void OnBackPressed()
        {
            var viewModel = (IBaseViewModel)ViewModel;
            try
            {
                viewModel.OnBackPressed();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, ex.Message);
            }            
        }

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Handle the back button press
			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		#endregion

		#region Log

        /// <summary>
        /// Log debug messages
        /// Note:
        ///     It's important to log all the logical steps in every activity in order to have a clear idea of how the app is
        ///     behaving in the device and highjacked the execution when an specific device or version is having a problem
        /// 
        /// </summary>
        /// <param name="message">The message</param>
        private void LogDebug(string message)
        {
			// The message template has two named placeholders, filled in order with the runtime
			// type name and the message.
			Log.LogDebug("{ type } - { message }", this.GetType().Name, message);
        }
		
		#endregion
	}
}
