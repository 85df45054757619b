using System.Windows.Input;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

/// <summary>
/// A command that runs a synchronous action with its typed parameter; it can always execute.
/// </summary>
public class RelayCommand<T> : ICommand
{
    private readonly Action<T> _execute;

    public RelayCommand(Action<T> execute) => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => _execute((T)parameter!);
}
