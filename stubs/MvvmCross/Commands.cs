// Stand-in for MvvmCross's commands: synchronous and asynchronous, with and without a parameter.
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// This stub never raises CanExecuteChanged and has no RaiseCanExecuteChanged, which
        /// MvvmCross's commands offer so bound views query CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanExecute();

        public bool CanExecute() => canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => Execute();

        public void Execute()
        {
            if (CanExecute())
                execute();
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanExecute((T)parameter);

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => Execute((T)parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                execute(parameter);
        }
    }

    /// <summary>
    /// Unless concurrent executions are allowed, an execution started while another one runs is
    /// skipped.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool allowConcurrentExecutions;
        private int running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            this.allowConcurrentExecutions = allowConcurrentExecutions;
        }

        protected async Task Run(Func<Task> execution)
        {
            if (Interlocked.Increment(ref running) > 1 && !allowConcurrentExecutions)
            {
                Interlocked.Decrement(ref running);
                return;
            }

            try
            {
                // Resumes on the thread the command ran on (the main thread for a tap), so the
                // execution has ended once the main thread is idle.
                await execution();
            }
            finally
            {
                Interlocked.Decrement(ref running);
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanExecute();

        /// <summary>
        /// This CanExecute ignores a running execution; MvvmCross's async commands that disallow
        /// concurrency report false while one runs, whereas this stub only skips the overlapping
        /// run inside Run.
        /// </summary>
        public bool CanExecute() => canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _ = ExecuteAsync(parameter);

        public Task ExecuteAsync(object parameter = null) => CanExecute() ? Run(execute) : Task.CompletedTask;
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => CanExecute((T)parameter);

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _ = ExecuteAsync((T)parameter);

        public Task ExecuteAsync(T parameter) => CanExecute(parameter) ? Run(() => execute(parameter)) : Task.CompletedTask;
    }
}
