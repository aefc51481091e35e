/*
 * Queues asynchronous jobs and runs them once the MvvmCross Android setup reports the Initialized
 * state. The single instance subscribes to the setup's StateChanged event when it is built and
 * keeps only a weak reference to the setup. EnqueuePostSetupTask adds a job, then either drains
 * the queue at once if setup is already initialized or starts initialization, whose Initialized
 * event drains it through OnStateChanged. A failing job is logged and the remaining jobs still
 * run.
 */
using Pridavex.Core.Diagnostics;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Pridavex.Droid.Misc.MvvmCross
{
  public class GlobalSetupMonitor
  {
    /// <summary>
    /// Passing true makes the lazy value thread-safe, so only one instance is built even if several
    /// threads ask for it first.
    /// </summary>
    private static readonly Lazy<GlobalSetupMonitor>                InstanceLazy = new Lazy<GlobalSetupMonitor>(() => new GlobalSetupMonitor(), true);
    private static readonly ILogger                                Log          = CoreLoggerFactory.Default.CreateLogger<GlobalSetupMonitor>();
    private readonly ConcurrentQueue<Func<Task>>                   _tasks;
    /// <summary>
    /// The weak reference lets the setup singleton be collected; Setup then returns null.
    /// </summary>
    private readonly WeakReference<MvxSetupSingleton>              _setupWeak;

    public static GlobalSetupMonitor Instance => InstanceLazy.Value;

    private MvxSetupSingleton Setup
    {
      get
      {
        return _setupWeak.TryGetTarget(out var value)
                 ? value
                 : null;
      }
    }
      
    private GlobalSetupMonitor()
    {
      _tasks = new ConcurrentQueue<Func<Task>>();
      var setup = MvxAndroidSetupSingleton.EnsureSingletonAvailable(MvxAndroidApplication.Instance);
      setup.PlatformSetup<Setup>().StateChanged += OnStateChanged;
      _setupWeak = new WeakReference<MvxSetupSingleton>(setup);
    }
      
    private async void OnStateChanged(object sender, MvxSetupStateEventArgs e)
    {
      if (e.SetupState == MvxSetupState.Initialized)
        await InitializationComplete().ConfigureAwait(false);
    }

    public async Task InitializationComplete()
    {
      // Loops until the queue is empty, so jobs added while another job is awaited run in the same
      // pass; each job is dequeued by one caller only.
      while (_tasks.TryDequeue(out var job))
      {
        try
        {
          await job();
        }
        catch (Exception e)
        {
          Log.LogError(e, "Setup monitor error occured");
        }
      }
    }

    /// <summary>
    /// Being async void, the caller cannot await the job or see its exceptions.
    /// </summary>
    public async void EnqueuePostSetupTask(Func<Task> task)
    {
      _tasks.Enqueue(task);
      var setup = Setup;
      // With the setup gone the job stays queued until a later drain.
      if (setup == null) return;
        
      if (setup.PlatformSetup<Setup>().State == MvxSetupState.Initialized)
        await InitializationComplete();
      else
        setup.EnsureInitialized();
    }
  }
}
