/*
 * Reads the product version and the PatientAdministrationSystem value from the version service
 * once, when constructed, and exposes them as fixed strings. The close command does not close
 * anything itself: it sets ShouldClose to true, and the PropertyChanged notification that follows
 * is the only way this object signals that it should close.
 */
using System.Runtime.CompilerServices;
using AsyncAwaitBestPractices.MVVM;
using Ixtarex.Toolbar.Client.Services.Versioning;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public class AboutDialogViewModel : IViewModel
{
    private bool _shouldClose;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public IAsyncCommand CloseWindowCommand { get; }

    public string ProductVersion { get; }

    public string? PasImplementation { get; }

    public bool ShouldClose
    {
        get => _shouldClose;
        set
        {
            // Assigning the current value again raises no notification, so once ShouldClose is
            // true any further close command is silent.
            if (_shouldClose == value)
            {
                return;
            }

            _shouldClose = value;
            OnPropertyChanged();
        }
    }

    public AboutDialogViewModel(IVersionInformationService service)
    {
        ArgumentNullException.ThrowIfNull(service);

        var version = service.GetVersion();

        ProductVersion = version.Version;
        PasImplementation = version.PatientAdministrationSystem;

        CloseWindowCommand = new AsyncCommand(() =>
        {
            ShouldClose = true;

            return Task.CompletedTask;
        });
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
