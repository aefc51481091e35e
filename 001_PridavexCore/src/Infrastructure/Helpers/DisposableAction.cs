using System;

namespace Pridavex.Core.Infrastructure.Helpers
{
    /// <summary>
    /// Simple IDisposable wrapper to run an action on Dispose.
    /// </summary>
    public class DisposableAction : IDisposable
    {
        private readonly Action action;

        public DisposableAction(Action a)
        {
            action = a;
        }

        public void Dispose()
        {
            // Action exceptions are swallowed, so Dispose never throws.
            try
            {
                // A null action does nothing; every Dispose call runs the action again.
                action?.Invoke();
            }
            catch
            {
                // ignore
            }
            GC.SuppressFinalize(this);
        }
    }
}
