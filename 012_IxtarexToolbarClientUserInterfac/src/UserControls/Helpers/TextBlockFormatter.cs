/*
 * An attached property lets a binding supply XAML inline markup as a string for a TextBlock. On
 * each change, the handler clears the block's Text and Inlines and wraps the string in a Span
 * declared in the WPF presentation namespace. It then parses that Span and adds it as the block's
 * only inline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Ixtarex.Toolbar.Client.UserInterface.UserControls.Helpers
{
    public class TextBlockFormatter
    {
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockFormatter),
                                                new PropertyMetadata(null, FormattedTextPropertyChanged));

        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }

        public static string? GetFormattedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        private static void FormattedTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property must be attached to a TextBlock, because the handler works on the
            // target as one.
            var textBlock = d as TextBlock;
            textBlock.ClearValue(TextBlock.TextProperty);
            var inlines = textBlock.Inlines;
            inlines.Clear();
            // A null value becomes an empty string, so the block is left with an empty Span.
            var newFormattedText = (string)e.NewValue ?? string.Empty;
            const string ns      = @"http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            // The xmlns lets XamlReader resolve elements such as Bold or Run, and xml:space keeps
            // spaces. For example, "Hi <Bold>you</Bold>" becomes a Span holding "Hi " and a bold
            // "you". Markup that isn't well-formed makes Parse throw.
            newFormattedText = $"<Span xml:space=\"preserve\" xmlns=\"{ns}\">{newFormattedText}</Span>";
            var span = (Span)XamlReader.Parse(newFormattedText);
            inlines.Add(span);
        }
    }
}
