using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;


namespace PoweredBy.BA.Helpers;

/// <summary>
/// A command that uses lambda functions instead of interfaces to receive commands.
/// This also allows for chaining.
/// </summary>
public class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Predicate<object?>? _canExecute;


    /// <summary>
    /// Create a relay command that is always executable.
    /// </summary>
    /// <param name="execute">The command action to execute</param>
    public RelayCommand(Action<object?> execute)
        : this(execute, null)
    {
    }

    /// <summary>
    /// Create a relay command that is executed on demand.
    /// </summary>
    /// <param name="execute">The command action to execute</param>
    /// <param name="canExecute">The action to evaluate whether the command can execute</param>
    public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute)
    {
        _execute = execute;
        _canExecute = canExecute;
    }


    /// <summary>
    /// A notification that we should retest whether the command can execute.
    /// </summary>
    public event EventHandler? CanExecuteChanged
    {
        // Requery is driven by WPF's CommandManager, which raises RequerySuggested on input and
        // focus changes. This command never raises the event itself. CommandManager holds handlers
        // weakly, so subscribers must keep their own reference.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }


    /// <summary>
    /// Used to determine if the command can be executed
    /// </summary>
    /// <returns>True if we can be executed</returns>
    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;


    /// <summary>
    /// Execute the command.
    /// </summary>
    public virtual void Execute(object? parameter) => _execute(parameter);
}
