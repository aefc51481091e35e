namespace Pridavex.Core.Helpers;

using System.Net;
using System.Linq.Expressions;
using System.Reflection;

/// <summary>
/// Helpers methods to run tasks.
/// </summary>
public static class TaskHelper
{
    /// <summary>
    /// A response whose status is in this list is returned at once instead of retried, even when it
    /// reports no success.
    /// </summary>
    private static readonly HttpStatusCode[] ExcludeFromRetryStatusCodes = new HttpStatusCode[]
    {
        HttpStatusCode.OK,
        HttpStatusCode.Found,
        HttpStatusCode.BadRequest,
        HttpStatusCode.Forbidden,
        HttpStatusCode.Unauthorized,
        HttpStatusCode.NotImplemented
    };

    /// <summary>
    /// Keyed by UniqueTaskIdentifier, which is equal only for the same name, result type and
    /// parameter. Every access goes through a lock on this dictionary.
    /// </summary>
    private static readonly Dictionary<UniqueTaskIdentifier, Task> UniqueTasks = new Dictionary<UniqueTaskIdentifier, Task>();

    /// <summary>
    /// Of the two tasks for which we are waiting for the result, the one with the specified timeout and cancellation is executed first.
    /// </summary>
    /// <typeparam name="T">Task type.</typeparam>
    /// <param name="task">Execution task.</param>
    /// <param name="millisecondsTimeout">Timeout.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Task result.</returns>
    public static async Task<T> WithTimeout<T>(Task<T> task, int millisecondsTimeout, CancellationToken token = default)
    {
        if (task is null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        if (millisecondsTimeout <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(millisecondsTimeout));
        }

        var delayTask = Task.Delay(millisecondsTimeout, token);

        var type = await Task.WhenAny(task, delayTask).ConfigureAwait(false);

        // On timeout the original task keeps running; it is only observed in the background so a
        // later cancellation exception stays unobserved.
        if (delayTask == type)
        {
            RunNotAwaited(task);
            // The delay task is canceled only when the token fires, so cancellation and timeout
            // raise different exceptions.
            if (delayTask.IsCanceled)
            {
                throw new TaskCanceledException();
            }

            throw new TimeoutException();
        }

        // The task has already completed here, so this await returns or rethrows at once.
        return await task;
    }

    /// <summary>
    /// Executes the task and ignores the result.
    /// </summary>
    /// <param name="task">Execution task.</param>
    public static async void RunNotAwaited(Task task)
    {
        if (task is null)
        {
            throw new ArgumentNullException(nameof(task));
        }

        // Every fault is observed here, so none escapes this async void method.
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs a task multiple times by counting the number of attempts.
    /// </summary>
    /// <typeparam name="T">Response type.</typeparam>
    /// <param name="expression">Expression.</param>
    /// <param name="retries">Number of attempts.</param>
    /// <param name="timeout">Request interrupt after waiting.</param>
    /// <param name="token">Cancelation token.</param>
    /// <returns>Result.</returns>
    public static async Task<T> RunWithRetriesAsync<T>(Expression<Func<Task<T>>> expression, int retries, TimeSpan timeout, CancellationToken token)
        where T : Infrastructure.IResponseWrapper
    {
        // Holds the last response received, so after exhausted attempts the caller gets the final
        // failure, or default when no attempt produced a response.
        var errorResult = default(T);
        var currentTry = 0;
        // The body runs once plus once per retry: retries 3 gives up to 4 attempts.
        do
        {
            try
            {
                if (token.IsCancellationRequested)
                {
                    return errorResult!;
                }

                // Delays grow linearly by 1.5 s per attempt: 1.5 s, 3 s, 4.5 s before the second,
                // third and fourth attempts.
                if (currentTry > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(currentTry * 1.5f), token);
                }

                // Compiling rebuilds the delegate on every attempt, so each attempt gets a fresh
                // task from the expression.
                var task = expression.Compile();
                errorResult = await WithTimeout(task.Invoke(), (int)timeout.TotalMilliseconds, token);

                // A null response throws here and is treated like any other failed attempt.
                if (errorResult.Success || ExcludeFromRetryStatusCodes.Any(x => x == errorResult.StatusCode))
                {
                    return errorResult;
                }
            }
            catch (Exception)
            {
            }
        }
        while (++currentTry <= retries);

        return errorResult!;
    }

    /// <summary>
    /// Runs a task multiple times by counting the number of attempts.
    /// </summary>
    /// <typeparam name="T">Response type.</typeparam>
    /// <param name="expression">Expression.</param>
    /// <param name="retries">Number of attempts.</param>
    /// <param name="token">Cancelation token.</param>
    /// <returns>Result.</returns>
    public static Task<T> RunWithRetriesAsync<T>(Expression<Func<Task<T>>> expression, int retries = 3, CancellationToken? token = null)
        where T : Infrastructure.IResponseWrapper
    {
        // Default attempt timeout is 10 seconds.
        return RunWithRetriesAsync(expression, retries, TimeSpan.FromSeconds(10), token ?? CancellationToken.None);
    }

    /// <summary>
    /// Returns MethodInfo from expression.
    /// </summary>
    /// <typeparam name="T">Action/Func type.</typeparam>
    /// <param name="expression">Expression as Action/Func type.</param>
    /// <returns>MethodInfo.</returns>
    private static MethodInfo? TryGetMethodInfo<T>(Expression<T> expression)
    {
        MethodInfo? methodInfo = null;
        try
        {
            if ((expression.Body as MethodCallExpression) is { } mce)
            {
                methodInfo = mce.Method;
            }
        }
        catch (Exception)
        {
        }

        return methodInfo;
    }

    /// <summary>
    /// Выполняет циклически задачу, формирует уникальный идентификатор на выполняемую задачу, оставшуюся задачу возвращает уже выполняемую.
    /// </summary>
    /// <typeparam name="T">Response type.</typeparam>
    /// <param name="name">Unique name.</param>
    /// <param name="taskAction">Task.</param>
    /// <param name="parameter">Unique task parameter.</param>
    /// <returns>Result.</returns>
    public static async Task<T> RunUnique<T>(string name, Func<Task<T>> taskAction, object parameter = null)
    {
        if (taskAction is null)
        {
            throw new ArgumentNullException(nameof(taskAction));
        }

        // Calls with the same name, result type and parameter hash join one running task.
        var identifier = new UniqueTaskIdentifier(name, typeof(T), parameter);
        Task<T> currentTask = null;
        lock (UniqueTasks)
        {
            if (UniqueTasks.ContainsKey(identifier))
            {
                // The result type is part of the key, so the entry holds a task of this type.
                currentTask = (Task<T>)UniqueTasks[identifier];
            }

            // A faulted task is replaced so that a failure is not handed to later callers; a
            // canceled task is still shared.
            if (currentTask is null || currentTask.IsFaulted)
            {
                if (currentTask is not null)
                {
                    UniqueTasks.Remove(identifier);
                }

                // The task is started inside the lock so no second caller can start a duplicate
                // between the check and the insert.
                var task = Task.Run(taskAction);
                UniqueTasks[identifier] = task;
                currentTask = task;
            }
        }

        try
        {
            return await currentTask.ConfigureAwait(false);
        }
        finally
        {
            // The first caller to finish removes the entry, so a caller arriving afterwards starts
            // a new run even if others are still awaiting. An entry that a newer run has taken over
            // stays.
            lock (UniqueTasks)
            {
                if (UniqueTasks.TryGetValue(identifier, out var entry) && entry == currentTask)
                {
                    UniqueTasks.Remove(identifier);
                }
            }
        }
    }

    /// <summary>
    /// Выполняет циклически задачу, формирует уникальный идентификатор на выполняемую задачу, оставшуюся задачу возвращает уже выполняемую.
    /// </summary>
    /// <param name="name">Unique name.</param>
    /// <param name="taskAction">Task.</param>
    /// <param name="parameter">Unique task parameter.</param>
    /// <returns>Result.</returns>
    public static async Task RunUnique(string name, Func<Task> taskAction, object parameter = null)
    {
        await RunUnique(name, async () =>
        {
            await taskAction().ConfigureAwait(false);
            return true;
        }, parameter).ConfigureAwait(false);
    }

    /// <summary>
    /// Выполняет задачу с задержкой.
    /// </summary>
    /// <param name="task">Запрос.</param>
    /// <param name="delay">Задержка в мм.</param>
    /// <param name="token">Токен для отмены запроса.</param>
    /// <returns>Данные.</returns>
    public static async Task RunWithDelay(Func<Task> task, TimeSpan delay, CancellationToken token)
    {
        // Adapts a void task to the generic overload; the boolean result is discarded.
        await RunWithDelay(async () =>
        {
            await task().ConfigureAwait(false);
            return true;
        }, delay, token);
    }

    /// <summary>
    /// Выполняет задачу с задержкой.
    /// </summary>
    /// <typeparam name="T">Response type.</typeparam>
    /// <param name="task">Запрос.</param>
    /// <param name="delay">Задержка в мм.</param>
    /// <param name="token">Токен для отмены запроса.</param>
    /// <returns>Данные.</returns>
    public static async Task<T> RunWithDelay<T>(Func<Task<T>> task, TimeSpan delay, CancellationToken token)
    {
        // Returns default when the delay is canceled or the task throws; every exception is
        // swallowed.
        var result = default(T);

        try
        {
            await Task.Delay(delay, token).ConfigureAwait(false);
            result = await task().ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception)
        {
        }

        return result;
    }

    public struct UniqueTaskIdentifier
    {
        private readonly int hashCode;
        private readonly string name;
        private readonly Type type;
        private readonly object parameter;

        public string UniqName { get; }

        public UniqueTaskIdentifier(string name, Type type, object parameter)
        {
            // XOR of the parts means swapping equal hashes between name and parameter gives the
            // same hash, and null parts contribute 0; Equals tells such keys apart.
            this.hashCode = (name?.GetHashCode() ?? 0) ^ (type?.GetHashCode() ?? 0) ^ (parameter?.GetHashCode() ?? 0);
            this.UniqName = $"'{name}' UTI: {hashCode}";
            this.name = name;
            this.type = type;
            this.parameter = parameter;
        }

        public override bool Equals(object obj)
        {
            // Equal for the same name, result type and parameter; a null argument is not equal.
            return obj is UniqueTaskIdentifier other && name == other.name && type == other.type && Equals(parameter, other.parameter);
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }
    }
}
