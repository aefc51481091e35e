// Stand-in for MvvmCross's Android platform services: the current top activity and the main thread dispatcher.
using Android.App;
using Android.OS;
using Android.StandIn;
using MvvmCross.Base;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// The resumed activity, followed through the application's lifecycle callbacks; null once it
    /// stops (the app went to the background) or is destroyed.
    /// </summary>
    public class MvxAndroidCurrentTopActivity : Java.Lang.Object, IMvxAndroidCurrentTopActivity, Application.IActivityLifecycleCallbacks
    {
        private volatile Activity activity;

        public Activity Activity => activity;

        public void OnActivityResumed(Activity resumed) => activity = resumed;

        public void OnActivityStopped(Activity stopped) => Forget(stopped);

        public void OnActivityDestroyed(Activity destroyed) => Forget(destroyed);

        public void OnActivityCreated(Activity created, Bundle savedInstanceState)
        {
        }

        public void OnActivityPaused(Activity paused)
        {
        }

        public void OnActivitySaveInstanceState(Activity saved, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity started)
        {
        }

        private void Forget(Activity gone)
        {
            if (activity == gone)
                activity = null;
        }
    }

    /// <summary>
    /// Runs inline on the main thread, otherwise queues to it; the task completes when the action
    /// has run. Masked exceptions are traced.
    /// </summary>
    public class MvxAndroidMainThreadDispatcher : IMvxMainThreadAsyncDispatcher
    {
        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (Phone.IsMainThread)
            {
                Run(action, maskExceptions);
                return Task.CompletedTask;
            }

            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Phone.Post(() =>
            {
                try
                {
                    Run(action, maskExceptions);
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        private static void Run(Action action, bool maskExceptions)
        {
            try
            {
                action();
            }
            catch (Exception e) when (maskExceptions)
            {
                System.Diagnostics.Trace.WriteLine($"Main thread action failed: {e}");
            }
        }
    }
}
