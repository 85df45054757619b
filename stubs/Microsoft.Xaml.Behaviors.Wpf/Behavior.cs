// Stand-in for Microsoft.Xaml.Behaviors.Behavior / Behavior<T> (package Microsoft.Xaml.Behaviors.Wpf): an object
// attached to one element through Interaction.Behaviors. It is a Freezable so that bindings on it see the
// element's DataContext.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public interface IAttachedObject
{
    DependencyObject? AssociatedObject { get; }

    void Attach(DependencyObject dependencyObject);

    void Detach();
}

public abstract class Behavior : Freezable, IAttachedObject
{
    private readonly Type _associatedType;

    protected Behavior(Type associatedType) => _associatedType = associatedType;

    protected DependencyObject? AssociatedObjectCore { get; private set; }

    DependencyObject? IAttachedObject.AssociatedObject => AssociatedObjectCore;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, AssociatedObjectCore)) return;
        if (AssociatedObjectCore is not null)
            throw new InvalidOperationException("A behavior can be attached to one object only.");
        if (!_associatedType.IsInstanceOfType(dependencyObject))
            throw new InvalidOperationException($"{GetType().Name} cannot be attached to a {dependencyObject.GetType().Name}.");
        AssociatedObjectCore = dependencyObject;
        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        AssociatedObjectCore = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType())!;
}

public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior() : base(typeof(T))
    {
    }

    protected T AssociatedObject => (T)AssociatedObjectCore!;
}
