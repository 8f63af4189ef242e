using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.BA.Helpers;

/// <summary>
/// Async command implementation that allows to wait until asynchronous operation is completed.
/// This allows showing a progress indicator and handle visibility of controls.
/// </summary>
public class AsyncRelayCommand : RelayCommand
{
    private TaskCompletionSource<bool>? _completionSource;
    private Task? _execution;

    public AsyncRelayCommand(Action<object?> execute)
        : base(execute)
    {
    }

    public AsyncRelayCommand(Action<object?> execute, Predicate<object?>? canExecute)
        : base(execute, canExecute)
    {
    }

    /// <summary>
    /// The run started last, completed once it has ended (also when it ended within Execute); null
    /// before the first run.
    /// </summary>
    public Task? Execution => _execution;

    public override void Execute(object? parameter)
    {
        TaskCompletionSource<bool> tcs = new();
        // Only the call that swaps null for a new source runs the action. A second Execute before
        // OnCompleted throws instead of starting a parallel run.
        if (Interlocked.CompareExchange(ref _completionSource, tcs, null) != null)
        {
            throw new InvalidOperationException("Only one operation can execute at one time.");
        }

        _execution = tcs.Task;
        base.Execute(parameter);
    }

    /// <summary>
    /// Must be called when the work started by the action ends. It clears the source so the command
    /// can run again and completes Execution for anyone awaiting it, and it does nothing when no
    /// run is pending.
    /// </summary>
    public void OnCompleted()
    {
        if (Interlocked.Exchange(ref _completionSource, null) is TaskCompletionSource<bool> completionSource)
        {
            completionSource.SetResult(true);
        }
    }
}
