/*
 * Closes the attached Window when its CloseTrigger dependency property becomes true, so a binding
 * can close the window by setting a flag.
 */
using System.Windows;

using Microsoft.Xaml.Behaviors;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class CloseWindowBehavior : Behavior<Window>
{
    public bool CloseTrigger
    {
        get => (bool)GetValue(CloseTriggerProperty);
        set => SetValue(CloseTriggerProperty, value);
    }

    /// <summary>
    /// The change callback fires only on a real change, so the window closes on a false-to-true
    /// transition; setting true again while it is already true does nothing.
    /// </summary>
    public static readonly DependencyProperty CloseTriggerProperty = DependencyProperty.Register("CloseTrigger", typeof(bool), typeof(CloseWindowBehavior), new PropertyMetadata(false, OnCloseTriggerChanged));

    private static void OnCloseTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is CloseWindowBehavior behavior)
        {
            behavior.OnCloseTriggerChanged();
        }
    }

    private void OnCloseTriggerChanged()
    {
        if (CloseTrigger)
        {
            AssociatedObject.Close();
        }
    }
}
