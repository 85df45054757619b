/*
 * Runs a callback synchronously on the WPF dispatcher thread when an Application exists, otherwise
 * directly on the calling thread.
 */
using System;

namespace Ixtarex.Toolbar.Client.UserInterface;

public class UserInterfaceHelper
{
    public virtual void ExecuteOnUserInterfaceThread(Action callback)
    {
        if (System.Windows.Application.Current is not null)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => callback());
            return;
        }

        callback();
    }
}
