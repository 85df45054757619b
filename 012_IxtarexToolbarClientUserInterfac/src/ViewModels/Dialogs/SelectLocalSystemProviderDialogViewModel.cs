/*
 * Lets a user choose which local system connection is active from a sorted list of names. The
 * constructor takes a snapshot of the available names and the current name. The view edits
 * CurrentLocalSystemName, and OkCommand writes the choice back to the connection state only when
 * it differs from the live name, then sets ShouldClose. Both bindable properties go through
 * SetField, so PropertyChanged fires only on real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using AsyncAwaitBestPractices.MVVM;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Integration.Altatec;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public class SelectLocalSystemProviderDialogViewModel : IViewModel, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    private readonly ISupportChangingSelectedLocalSystemConnection _localSystemConnectionState;
    private string? _currentLocalSystemName;
    private bool _shouldClose;

    public IAsyncCommand OkCommand { get; init; }

    public SelectLocalSystemProviderDialogViewModel(ISupportChangingSelectedLocalSystemConnection localSystemConnectionState)
    {
        _localSystemConnectionState = localSystemConnectionState;

        // Sorted once with the default string comparer into a new list, so names added to the
        // connection state later do not appear while the dialog is open.
        LocalSystemNames = localSystemConnectionState.GetLocalSystemConnectionNames().OrderBy(name => name).ToList();
        _currentLocalSystemName = localSystemConnectionState.GetLocalSystemConnectionName();

        OkCommand = new AsyncCommand(async () =>
        {
            // Compares with the live name rather than the one captured when the dialog opened, so
            // choosing the name already in use makes no call.
            if (_currentLocalSystemName != localSystemConnectionState.GetLocalSystemConnectionName())
            {
                await _localSystemConnectionState.SetLocalSystemConnectionNameAsync(CurrentLocalSystemName!, CancellationToken.None);
            }

            // Set after the await, so if the change throws, ShouldClose stays false.
            ShouldClose = true;
        });
    }

    public List<string> LocalSystemNames { get; }

    public string? CurrentLocalSystemName
    {
        get => _currentLocalSystemName;
        set => SetField(ref _currentLocalSystemName, value);
    }

    public bool ShouldClose
    {
        get => _shouldClose;
        set => SetField(ref _shouldClose, value);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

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
