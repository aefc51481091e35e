using System.Threading;

namespace Pridavex.Core.Services
{
	public static class PushAwaiter
	{
		/// <summary>
		/// Recreated on access once completed, so each wait after a push or cancel gets a fresh
		/// task.
		/// </summary>
		static TaskCompletionSource<bool> pushAwaiterTokenSource;

		static CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Gets the task completion source.
		/// </summary>
		/// <value>The task completion source.</value>
		public static TaskCompletionSource<bool> TaskCompletionSource
		{
			get
			{
				if ((pushAwaiterTokenSource == null) || (pushAwaiterTokenSource.Task.IsCompleted))
				{
					pushAwaiterTokenSource = new TaskCompletionSource<bool>();
				}
				return pushAwaiterTokenSource;
			}
		}

		/// <summary>
		/// Waits for push.
		/// </summary>
		/// <returns>The for push.</returns>
		public static Task WaitForPush()
		{
			// reset the cancellation
			cancellationTokenSource = new CancellationTokenSource();

			var token = cancellationTokenSource.Token;

			// Cancel completes the current task as canceled; a push that already completed it
			// makes this a no-op.
			token.Register(() => TaskCompletionSource.TrySetCanceled(token));

			return TaskCompletionSource.Task;
		}

		/// <summary>
		/// Cancel any waiting tasks
		/// </summary>
		public static void Cancel()
		{
			// Does nothing if WaitForPush has never been called.
			cancellationTokenSource?.Cancel();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is canceled.
		/// </summary>
		/// <value><c>true</c> if this instance is canceled; otherwise, <c>false</c>.</value>
		public static bool IsCanceled => cancellationTokenSource?.IsCancellationRequested ?? false;
	}
}
