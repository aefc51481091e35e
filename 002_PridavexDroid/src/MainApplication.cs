/*
 * Sets up the MvvmCross Android application, runs the diagnostics init, enables vector resources
 * and registers itself for activity lifecycle callbacks. Started and stopped activities are
 * counted, and when the count rises from zero outside a configuration change the app is treated as
 * entering the foreground. At that point it asks the resolved push service, on a pool thread, to
 * check pending confirmations.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Pridavex.Core.Helpers;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Droid.Diagnostics;
using Pridavex.Droid.Infrastructure;
using Pridavex.Droid.Services;
using Pridavex.Droid.Views.LoginAccount;
using MvvmCross.Platforms.Android.Views;

namespace Pridavex.Droid
{
	[Application(LargeHeap = true)]
	public class MainApplication : MvxAndroidApplication<Setup, Core.App>, Application.IActivityLifecycleCallbacks
	{
		public MainApplication(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Number of activities started but not yet stopped; the step from 0 to 1 marks foreground
		/// and from 1 to 0 marks background.
		/// </summary>
		private int _activityReferences;
		/// <summary>
		/// Taken from each stopping activity, so a rotation drops the count to 0 and back to 1
		/// without firing either transition.
		/// </summary>
		private bool _isActivityChangingConfigurations;

		public override void OnCreate()
		{
			base.OnCreate();
			
			Crashlytics.Init();
			AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

			RegisterActivityLifecycleCallbacks(this);
		}

		public override void OnTerminate()
		{
			base.OnTerminate();
			UnregisterActivityLifecycleCallbacks(this);
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
		}

		public void OnActivityDestroyed(Activity activity)
		{
		}

		public void OnActivityPaused(Activity activity)
		{
		}

		public void OnActivityResumed(Activity activity)
		{
		}

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
		}

		public void OnActivityStarted(Activity activity)
		{
			if (++_activityReferences == 1 && !_isActivityChangingConfigurations)
				OnAppEntersForeground(activity);
		}

		public void OnActivityStopped(Activity activity)
		{
			_isActivityChangingConfigurations = activity.IsChangingConfigurations;
			if (--_activityReferences == 0 && !_isActivityChangingConfigurations)
				OnAppEntersBackground();
		}

		protected virtual void OnAppEntersForeground(Activity activity)
		{
			// The login screen and the push service's static flag both suppress the confirmation
			// check.
			if (activity is LoginAccountView || BasePushService.ShouldIgnoreBackgroundFetching)
				return;

			TaskHelper.RunNotAwaited(CheckPendingConfirmationsAsync());
		}

		protected virtual void OnAppEntersBackground()
		{
		}

		private Task CheckPendingConfirmationsAsync()
		{
			// Task.Run keeps the availability check and service call off the UI thread; the caller
			// does not await the task.
			return Task.Run(async () =>
			{
				GooglePlayServices.CheckAvailable();
				await MvxHelper.EnsureResolve<IPushService>().CheckPendingConfirmationsFromBackupChannelAsync()
					.ConfigureAwait(false);
			});
		}
	}
}
