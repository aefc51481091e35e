/*
 * Tests TaskHelper's helpers for retries, timeouts, cancellation, unawaited tasks and shared runs.
 * RunAsync loads a script of HTTP statuses and resets the call count. Call then plays one server
 * call per try, so after a run, calls tells how many tries TaskHelper made. The tests rely on
 * short real delays: one second between retries, 50 ms timeouts, and cancellation after 300 ms.
 */
using System.Net;
using Pridavex.Core.Helpers;
using Pridavex.Core.Infrastructure;
using Xunit;

namespace Pridavex.Tests;

public class TaskHelperTests
{
    private HttpStatusCode?[] script;
    private int calls;

    /// <summary>
    /// One server call: the next scripted status (the last one repeats); null throws.
    /// </summary>
    private Task<ResponseWrapper<string, string>> Call()
    {
        // Math.Min keeps reading the last entry once the script runs out; for example, (null, OK)
        // throws on the first call and succeeds on every later one.
        var status = script[Math.Min(calls++, script.Length - 1)] ?? throw new HttpRequestException("unreachable");
        var response = new ResponseWrapper<string, string>();
        if (status == HttpStatusCode.OK)
        {
            response.SetSuccess("done");
        }
        else
        {
            response.SetFailed("failed");
            response.StatusCode = status;
        }

        return Task.FromResult(response);
    }

    private Task<ResponseWrapper<string, string>> RunAsync(int retries, CancellationToken token, params HttpStatusCode?[] statuses)
    {
        (script, calls) = (statuses, 0);
        // The lambda starts a new Call for each try.
        return TaskHelper.RunWithRetriesAsync(() => Call(), retries, TimeSpan.FromSeconds(1), token);
    }

    [Fact]
    public async Task Failed_calls_are_retried_until_success_or_until_the_retries_are_used_up()
    {
        // With three retries, the first call throws and the second returns OK, so a thrown
        // exception counts as a failed try and is retried.
        var recovered = await RunAsync(3, default, null, HttpStatusCode.OK);
        Assert.Equal((true, 2), (recovered.Success, calls));

        // One retry means two calls in all, and the last failure is what comes back.
        var exhausted = await RunAsync(1, default, HttpStatusCode.ServiceUnavailable);
        Assert.Equal((false, HttpStatusCode.ServiceUnavailable, 2), (exhausted.Success, exhausted.StatusCode, calls));

        // A status that retrying cannot change is returned at once.
        var refused = await RunAsync(3, default, HttpStatusCode.BadRequest);
        Assert.Equal((false, HttpStatusCode.BadRequest, 1), (refused.Success, refused.StatusCode, calls));
    }

    [Fact]
    public async Task A_call_that_outlasts_its_timeout_is_given_up()
    {
        var never = new TaskCompletionSource<ResponseWrapper<string, string>>();

        await Assert.ThrowsAsync<TimeoutException>(() => TaskHelper.WithTimeout(never.Task, 50));
        Assert.Equal("done", await TaskHelper.WithTimeout(Task.FromResult("done"), 50));
        // With no retries and a call that never ends, the timeout leaves no response and null is
        // returned.
        Assert.Null(await TaskHelper.RunWithRetriesAsync(() => never.Task, 0, TimeSpan.FromMilliseconds(50), CancellationToken.None));
    }

    [Fact]
    public async Task Cancellation_stops_waiting_and_retrying()
    {
        using var canceled = new CancellationTokenSource();
        var waiting = TaskHelper.WithTimeout(new TaskCompletionSource<string>().Task, 10_000, canceled.Token);
        canceled.Cancel();
        await Assert.ThrowsAsync<TaskCanceledException>(() => waiting);

        // A token already canceled returns null before Call ever runs.
        Assert.Null(await RunAsync(3, canceled.Token, HttpStatusCode.OK));
        Assert.Equal(0, calls);

        // Canceled while waiting for the next try: the last failure comes back.
        using var duringDelay = new CancellationTokenSource(300);
        // The 300 ms cancellation falls inside the one-second wait after the first failed call.
        var failed = await RunAsync(3, duringDelay.Token, HttpStatusCode.InternalServerError);
        Assert.Equal((HttpStatusCode.InternalServerError, 1), (failed.StatusCode, calls));

        // With the canceled token, RunWithDelay returns null instead of the call's result.
        Assert.Null(await TaskHelper.RunWithDelay(() => Task.FromResult("late"), TimeSpan.FromSeconds(10), canceled.Token));
    }

    [Fact]
    public void A_given_up_call_that_fails_later_raises_nothing()
    {
        var context = new RecordingContext();
        var givenUp = new TaskCompletionSource<string>();
        // An async void method posts an unhandled fault to the context current when it started, so
        // the recording context is set only around the call.
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            TaskHelper.RunNotAwaited(givenUp.Task);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        // The fault comes after RunNotAwaited has returned, and must reach nothing.
        givenUp.SetException(new HttpRequestException("unreachable"));

        Assert.Equal(0, context.Posted);
    }

    [Fact]
    public async Task Unique_calls_share_a_run_only_for_the_same_name_and_parameter()
    {
        var gate = new TaskCompletionSource<string>();
        // first stays pending until gate is set, so joined arrives while a "lookup" run is under
        // way and gets that run's result.
        var first = TaskHelper.RunUnique("lookup", () => gate.Task);
        var joined = TaskHelper.RunUnique("lookup", () => Task.FromResult("second"));
        // No parameter and the parameter 0 give the same hash.
        var other = TaskHelper.RunUnique("lookup", () => Task.FromResult("other"), 0);
        gate.SetResult("first");

        Assert.Equal(["first", "first", "other"], await Task.WhenAll(first, joined, other));
    }

    /// <summary>
    /// Counts what is posted to it, such as a fault an async void method raises, and runs nothing.
    /// </summary>
    private sealed class RecordingContext : SynchronizationContext
    {
        public int Posted { get; private set; }

        /// <summary>
        /// The callback is counted and never run, so a posted exception is never rethrown.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state) => Posted++;
    }
}
