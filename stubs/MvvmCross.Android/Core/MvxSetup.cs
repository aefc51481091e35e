// Stand-in for MvvmCross's setup: the setup states, the setup contract and the singleton that runs it once.

namespace MvvmCross.Core
{
    public enum MvxSetupState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public class MvxSetupStateEventArgs : EventArgs
    {
        public MvxSetupStateEventArgs(MvxSetupState setupState)
        {
            SetupState = setupState;
        }

        public MvxSetupState SetupState { get; }
    }

    /// <summary>
    /// Builds the IoC container, the app, the bindings and the presenter when initialized.
    /// </summary>
    public interface IMvxSetup
    {
        MvxSetupState State { get; }
        void Initialize();
    }

    /// <summary>
    /// Holds the platform setup and runs it once. EnsureInitialized blocks other threads while the
    /// setup runs; a call from inside the running setup returns at once.
    /// </summary>
    public abstract class MvxSetupSingleton
    {
        private readonly object sync = new();

        protected IMvxSetup Setup { get; set; }

        public T PlatformSetup<T>() where T : IMvxSetup => (T)Setup;

        public void EnsureInitialized()
        {
            lock (sync)
            {
                if (Setup.State == MvxSetupState.Uninitialized)
                    Setup.Initialize();
            }
        }
    }
}
