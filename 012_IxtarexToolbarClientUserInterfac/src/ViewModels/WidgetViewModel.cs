using System.Runtime.CompilerServices;
using Ardalis.GuardClauses;
using AsyncAwaitBestPractices.MVVM;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

/// <summary>
/// View model for one toolbar widget, exposing its identity, icon and busy or alert state to the
/// view and publishing a selection event when the widget is chosen.
/// </summary>
public class WidgetViewModel : System.ComponentModel.INotifyPropertyChanged
{
    #region Fields

    /// <summary>
    /// The mediator for handling events.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// Private field reference to the Widget class itself.
    /// </summary>
    private readonly Widget _widget;

    /// <summary>
    /// Indicates if an alert is required.
    /// </summary>
    private bool _isAlertRequired;

    /// <summary>
    /// Indicates if the widget is busy.
    /// </summary>
    private bool _isBusy;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets the underlying widget model.
    /// </summary>
    public Widget Value => _widget;

    /// <summary>
    /// Gets the bitmap image for the custom icon.
    /// </summary>
    public System.Windows.Media.ImageSource? CustomIconSource { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the widget has a custom icon.
    /// </summary>
    public bool HasCustomIcon => CustomIconSource is not null;

    /// <summary>
    /// Gets the identifier of the widget as a string.
    /// </summary>
    public string Id => _widget.Id.Value;

    /// <summary>
    /// Gets the name of the widget.
    /// </summary>
    public string Name => _widget.Name.Value;

    /// <summary>
    /// Gets the icon of the widget.
    /// </summary>
    public string Icon => _widget.Icon.Value;

    /// <summary>
    /// Gets the command triggered when the widget is selected.
    /// </summary>
    public IAsyncCommand WidgetSelectedCommand { get; }

    /// <summary>
    /// Gets a value indicating whether an alert is required.
    /// </summary>
    public bool IsAlertRequired
    {
        get => _isAlertRequired;
        set
        {
            if (_isAlertRequired == value)
            {
                return;
            }

            _isAlertRequired = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the widget is busy.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
            {
                return;
            }

            _isBusy = value;
            OnPropertyChanged();
        }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WidgetViewModel"/> class.
    /// </summary>
    /// <param name="widget">The widget associated with this view model.</param>
    /// <param name="mediator">The mediator for publishing events.</param>
    /// <exception cref="ArgumentNullException">Thrown when widget or mediator is null.</exception>
    public WidgetViewModel(Widget widget, IMediator mediator)
    {
        _widget = Guard.Against.Null(widget);
        _mediator = Guard.Against.Null(mediator);
        // Selection is only allowed while the widget is not busy, so a second click cannot publish
        // a second event before the first completes.
        WidgetSelectedCommand = new AsyncCommand(OnSelectedAsync, _ => !IsBusy);

        // A custom icon is optional; when it is absent or cannot be decoded, CustomIconSource
        // stays null and HasCustomIcon reports false so the view falls back to the named icon.
        if (widget.CustomIcon is not null)
        {
            try
            {
                // Decoded in a method of its own, so that without WPF (as in tests) only this call fails.
                DecodeIcon(widget.CustomIcon.Content);
            }
            catch (Exception)
            {
                // Do nothing
            }
        }
    }

    #endregion Constructors

    private void DecodeIcon(byte[] content)
    {
        using var stream = new System.IO.MemoryStream(content);

        var bitmap = new System.Windows.Media.Imaging.BitmapImage();
        bitmap.BeginInit();
        bitmap.StreamSource = stream;
        // OnLoad reads the whole image during EndInit, which is what lets the stream be
        // disposed at the end of this block without breaking the bitmap.
        bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        // Freezing makes the bitmap read-only so it can be used from threads other than
        // the one that created it.
        bitmap.Freeze();

        CustomIconSource = bitmap;
    }

    #region Events

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    #endregion Events

    #region Methods

    /// <summary>
    /// Determines whether the widget identifier matches the specified widget identifier.
    /// </summary>
    /// <param name="widgetId">The widget identifier to compare.</param>
    /// <returns>True if the widget identifier matches; otherwise, false.</returns>
    public bool Equals(WidgetId widgetId)
    {
        // Compares by identifier only, so two widgets with the same id match here even if their
        // other values differ.
        return _widget.Id.Equals(widgetId);
    }

    /// <summary>
    /// Determines whether the widget matches the specified widget.
    /// </summary>
    /// <param name="widget">The widget to compare.</param>
    /// <returns>True if the widget matches; otherwise, false.</returns>
    public bool Equals(Widget widget)
    {
        return _widget.Equals(widget);
    }

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for the specified property.
    /// </summary>
    /// <param name="propertyName">The name of the property that changed, automatically inferred.</param>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        // The command's CanExecute depends on IsBusy, so the view must be told to re-query it
        // whenever IsBusy changes, whether through the property or SetField.
        if (propertyName == nameof(IsBusy))
        {
            WidgetSelectedCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Sets the field to the specified value and raises the <see cref="PropertyChanged"/> event if the value changes.
    /// </summary>
    /// <typeparam name="T">The type of the field.</typeparam>
    /// <param name="field">The reference to the field.</param>
    /// <param name="value">The new value of the field.</param>
    /// <param name="propertyName">The name of the property that changed, automatically inferred.</param>
    /// <returns>True if the field value changed; otherwise, false.</returns>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);

        return true;
    }

    /// <summary>
    /// IsBusy is cleared once Publish completes, whether it returns normally or a handler throws,
    /// so the widget becomes selectable again.
    /// </summary>
    private async Task OnSelectedAsync()
    {
        // Note: Set the IsBusy flag to true to prevent the widget from being selected multiple times.
        IsBusy = true;

        try
        {
            await _mediator.Publish(new ToolbarWidgetSelectedEvent(_widget));
        }
        finally
        {
            // Note: Set the IsBusy flag to false to allow the widget to be re-selected when the operation is complete.
            IsBusy = false;
        }
    }

    #endregion Methods
}
