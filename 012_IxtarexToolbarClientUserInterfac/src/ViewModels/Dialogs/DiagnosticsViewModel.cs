/*
 * Runs the diagnostics use case and mirrors its progress into a bindable list of steps. Starting
 * creates a cancellation source, sets DiagnosticsInProgress and passes three callbacks to the use
 * case. The first callback rebuilds the list from the check names, and the other two swap a step,
 * found by name, for a new in-progress or finished snapshot. DiagnosticsInProgress gates both
 * commands: start is enabled only while idle and cancel only while running. Cancel only signals
 * the token of the source held in the shared field.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using AsyncAwaitBestPractices.MVVM;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public class DiagnosticsViewModel : IViewModel, IDisposable
{
    private readonly DiagnosticsUseCase _useCase;

    private CancellationTokenSource? _cancellationTokenSource;

    private bool _diagnosticsInProgress;

    private string _clientIdLabel = string.Empty;

    public IAsyncCommand StartDiagnosticsCommand { get; init; }

    public IAsyncCommand CancelDiagnosticsCommand { get; init; }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<DiagnosticStepViewModel> DiagnosticSteps { get; } = [];

    public bool DiagnosticsInProgress
    {
        get => _diagnosticsInProgress;
        private set
        {
            if (_diagnosticsInProgress == value)
                return;

            _diagnosticsInProgress = value;
            OnPropertyChanged();
        }
    }

    public string ClientIdLabel
    {
        get => _clientIdLabel;
        set
        {
            if (_clientIdLabel == value)
                return;

            _clientIdLabel = value;
            OnPropertyChanged();
        }
    }

    public DiagnosticsViewModel(DiagnosticsUseCase useCase)
    {
        _useCase = useCase;

        StartDiagnosticsCommand = new AsyncCommand(StartDiagnosticsAsync, _ => !DiagnosticsInProgress);
        CancelDiagnosticsCommand = new AsyncCommand(CancelDiagnosticsAsync, _ => DiagnosticsInProgress);
    }

    public void Dispose()
    {
        _cancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// Called separately from the constructor; if the use case returns null, empty or whitespace,
    /// the label stays empty, otherwise an ID of abc gives the label Client ID: abc.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken)
    {
        var clientId = await _useCase.GetClientIdAsync(cancellationToken);
        if (!string.IsNullOrWhiteSpace(clientId))
            ClientIdLabel = "Client ID: " + clientId;
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Each command's CanExecute reads DiagnosticsInProgress, so both must be told to re-query
        // whenever that flag changes, or bound controls keep their old enabled state.
        if (propertyName == nameof(DiagnosticsInProgress))
        {
            StartDiagnosticsCommand.RaiseCanExecuteChanged();
            CancelDiagnosticsCommand.RaiseCanExecuteChanged();
        }

        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    private async Task StartDiagnosticsAsync()
    {
        try
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            DiagnosticsInProgress = true;
            await _useCase.RunDiagnosticsAsync(OnRunListReceived, OnDiagnosticCheckStarting, OnDiagnosticCheckCompleted, cancellationToken);
        }
        finally
        {
            // Runs whether the use case completes, is cancelled or throws, so the start command
            // becomes enabled again in every case.
            DiagnosticsInProgress = false;
            _cancellationTokenSource?.Dispose();
        }
    }

    private void OnRunListReceived(IEnumerable<string> diagnosticCheckNames)
    {
        // Clearing first means a new run shows only the newly received checks, each in a neutral
        // state.
        DiagnosticSteps.Clear();

        foreach (var name in diagnosticCheckNames)
        {
            DiagnosticSteps.Add(new DiagnosticStepViewModel
            {
                Name = name,
                IsSuccessful = false,
                IsFailure = false,
                InProgress = false
            });
        }
    }

    private void OnDiagnosticCheckStarting(string name)
    {
        var index = FindDiagnosticStepIndexInCollection(name);

        if (index is not null)
        {
            // Steps are immutable, so the entry is replaced by index; the collection then raises a
            // replace notification and the bound row redraws.
            DiagnosticSteps[index.Value] = new DiagnosticStepViewModel
            {
                Name = name,
                IsSuccessful = false,
                IsFailure = false,
                InProgress = true
            };
        }
    }

    private void OnDiagnosticCheckCompleted(string name, UnitResult<string> result)
    {
        var index = FindDiagnosticStepIndexInCollection(name);

        if (index is not null)
        {
            // A successful result shows a fixed message; a failed one shows the error text carried
            // by the result.
            var message = result.IsSuccess ? "Completed successfully." : result.Error;

            DiagnosticSteps[index.Value] = new DiagnosticStepViewModel
            {
                Name = name,
                IsSuccessful = result.IsSuccess,
                IsFailure = result.IsFailure,
                InProgress = false,
                Message = message
            };
        }
    }

    private Task CancelDiagnosticsAsync()
    {
        _cancellationTokenSource?.Cancel();

        return Task.CompletedTask;
    }

    private int? FindDiagnosticStepIndexInCollection(string name)
    {
        // Returns the position of the first step with exactly that name, or null when none
        // matches, so callbacks for unknown names change nothing; with steps Network and Licence,
        // Licence yields 1, and with duplicate names only the first is ever updated.
        return DiagnosticSteps.Select((step, i) => new { step, i }).FirstOrDefault(x => x.step.Name == name)?.i;
    }
}
