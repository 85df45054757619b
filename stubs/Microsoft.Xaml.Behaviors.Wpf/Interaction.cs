// Stand-in for Microsoft.Xaml.Behaviors.Interaction and its collections (package Microsoft.Xaml.Behaviors.Wpf):
// the Interaction.Behaviors and Interaction.Triggers attached collections. Items are attached to the element
// the collection belongs to, also when they are added later.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "b")]

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
        "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
        "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

    public static BehaviorCollection GetBehaviors(DependencyObject obj) => GetOrCreate<BehaviorCollection>(obj, ShadowBehaviorsProperty);

    public static TriggerCollection GetTriggers(DependencyObject obj) => GetOrCreate<TriggerCollection>(obj, ShadowTriggersProperty);

    private static T GetOrCreate<T>(DependencyObject obj, DependencyProperty property) where T : AttachableCollection, new()
    {
        if (obj.GetValue(property) is not T collection)
        {
            collection = new T();
            obj.SetValue(property, collection);
            collection.Attach(obj);
        }
        return collection;
    }
}

public abstract class AttachableCollection : FreezableCollection<Freezable>
{
    private DependencyObject? _owner;

    protected AttachableCollection() => ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;

    internal void Attach(DependencyObject owner)
    {
        _owner = owner;
        foreach (var item in this) ((IAttachedObject)item).Attach(owner);
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_owner is null) return;
        // Clear raises a Reset change with no OldItems, so in this stub cleared items stay
        // attached to the owner. The library's collection keeps a snapshot of its items and
        // detaches them on Reset.
        foreach (IAttachedObject item in e.OldItems ?? Array.Empty<object>()) item.Detach();
        foreach (IAttachedObject item in e.NewItems ?? Array.Empty<object>()) item.Attach(_owner);
    }
}

public sealed class BehaviorCollection : AttachableCollection
{
    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}

public sealed class TriggerCollection : AttachableCollection
{
    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}
