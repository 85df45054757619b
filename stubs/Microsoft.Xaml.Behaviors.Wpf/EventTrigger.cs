// Stand-in for Microsoft.Xaml.Behaviors.EventTrigger, TriggerAction and InvokeCommandAction (package
// Microsoft.Xaml.Behaviors.Wpf): when the named event of the element fires, the trigger's actions run;
// InvokeCommandAction executes its Command with its CommandParameter when the command can execute.
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

public abstract class TriggerAction : Freezable
{
    protected internal abstract void Invoke(object? parameter);
}

public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
{
    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}

[ContentProperty(nameof(Actions))]
public class EventTrigger : Freezable, IAttachedObject
{
    private Delegate? _handler;
    private EventInfo? _event;

    public EventTrigger() => SetValue(ActionsPropertyKey, new TriggerActionCollection());

    private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(Actions), typeof(TriggerActionCollection), typeof(EventTrigger), new PropertyMetadata());

    public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

    public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

    public string EventName { get; set; } = "Loaded";

    public DependencyObject? AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        _event = dependencyObject.GetType().GetEvent(EventName)
                 ?? throw new ArgumentException($"{dependencyObject.GetType().Name} has no event {EventName}.");
        var invoke = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;
        _handler = Delegate.CreateDelegate(_event.EventHandlerType!, this, invoke);
        _event.AddEventHandler(dependencyObject, _handler);
    }

    public void Detach()
    {
        if (AssociatedObject is not null && _event is not null) _event.RemoveEventHandler(AssociatedObject, _handler);
        AssociatedObject = null;
    }

    private void OnEvent(object sender, EventArgs e)
    {
        foreach (var action in Actions) action.Invoke(e);
    }

    protected override Freezable CreateInstanceCore() => new EventTrigger();
}

public sealed class InvokeCommandAction : TriggerAction
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
        nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected internal override void Invoke(object? parameter)
    {
        // With no CommandParameter set, this stub hands the event args to the command. The
        // library's InvokeCommandAction passes null in that case unless PassEventArgsToCommand
        // (off by default) or an EventArgsConverter is set.
        var commandParameter = CommandParameter ?? parameter;
        if (Command?.CanExecute(commandParameter) == true) Command.Execute(commandParameter);
    }

    protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
}
