/*
 * Builds a display string from the application version and the patient administration system that
 * the version service reports, and exposes it as a bindable property. The constructor computes the
 * text once, so bindings have a value before any event arrives. Each local system connection
 * changed event passed to Handle rebuilds the text, and SetField raises PropertyChanged only when
 * the new text differs from the old one.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels;

using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Infrastructure;

public class ApplicationVersionLabelViewModel
    : IViewModel
    , INotifyPropertyChanged
{
    private readonly IVersionInformationService _versionInformationService;
    private string _versionText;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ApplicationVersionLabelViewModel(IVersionInformationService versionInformationService)
    {
        this._versionInformationService = Guard.Against.Null(versionInformationService);
        this._versionText = CalculateVersionText(versionInformationService);
    }

    public string VersionText
    {
        get => this._versionText;
        private set
        {
            SetField(ref this._versionText, value);
        }
    }

    public Task Handle(LocalSystemConnectionChangedEvent message, CancellationToken cancellationToken)
    {
        // Recomputes from scratch; when the new text equals the current one, SetField suppresses
        // the notification.
        this.VersionText = CalculateVersionText(this._versionInformationService);
        return Task.CompletedTask;
    }

    private static string CalculateVersionText(IVersionInformationService service)
    {
        ApplicationVersion version = service.GetVersion();
        // The resource format gets the version as placeholder 0 and the patient administration
        // system as placeholder 1, and is formatted with the current culture.
        string format = Properties.Resources.ToolbarApplicationVersionDisplay;
        return string.Format(
            CultureInfo.CurrentCulture,
            format,
            version.Version,
            version.PatientAdministrationSystem);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns true only when the value changed; the caller's member name becomes the property name
    /// in the notification, so it has to be called from inside the property setter.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
