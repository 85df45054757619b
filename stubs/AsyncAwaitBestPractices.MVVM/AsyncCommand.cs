// Stand-in for AsyncAwaitBestPractices.MVVM.AsyncCommand / AsyncCommand<T> (package AsyncAwaitBestPractices.MVVM):
// an ICommand that runs an asynchronous delegate; Execute starts it without waiting, CanExecute asks the
// optional predicate, RaiseCanExecuteChanged raises CanExecuteChanged.
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM;

public abstract class BaseAsyncCommand : ICommand
{
    private readonly Func<object?, bool>? _canExecute;

    protected BaseAsyncCommand(Func<object?, bool>? canExecute) => _canExecute = canExecute;

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    // async void: an exception of the command goes to the caller's synchronisation context, as an event handler's does.
    async void ICommand.Execute(object? parameter) => await ExecuteParameterAsync(parameter);

    protected abstract Task ExecuteParameterAsync(object? parameter);
}

public class AsyncCommand : BaseAsyncCommand, IAsyncCommand
{
    private readonly Func<Task> _execute;

    public AsyncCommand(Func<Task> execute, Func<object?, bool>? canExecute = null) : base(canExecute)
        => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

    public Task ExecuteAsync() => _execute();

    protected override Task ExecuteParameterAsync(object? parameter) => ExecuteAsync();
}

public class AsyncCommand<T> : BaseAsyncCommand, IAsyncCommand<T>
{
    private readonly Func<T, Task> _execute;

    public AsyncCommand(Func<T, Task> execute, Func<object?, bool>? canExecute = null) : base(canExecute)
        => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

    public Task ExecuteAsync(T parameter) => _execute(parameter);

    protected override Task ExecuteParameterAsync(object? parameter) => ExecuteAsync(parameter is null ? default! : (T)parameter);
}
