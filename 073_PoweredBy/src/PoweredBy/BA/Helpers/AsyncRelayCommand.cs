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

    public AsyncRelayCommand(Action<object?> execute)
        : base(execute)
    {
    }

    public AsyncRelayCommand(Action<object?> execute, Predicate<object?>? canExecute)
        : base(execute, canExecute)
    {
    }

    /// <summary>
    /// Null when no run is pending.
    /// </summary>
    public Task? Execution => _completionSource?.Task;

    public override void Execute(object? parameter)
    {
        TaskCompletionSource<bool> tcs = new();
        // Only the call that swaps null for a new source runs the action. A second Execute before
        // OnCompleted throws instead of starting a parallel run.
        if (Interlocked.CompareExchange(ref _completionSource, tcs, null) != null)
        {
            throw new InvalidOperationException("Only one operation can execute at one time.");
        }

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
