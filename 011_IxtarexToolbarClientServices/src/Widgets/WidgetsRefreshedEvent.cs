/*
 * Tells MediatR subscribers how a widget refresh ended. The list constructor marks success with
 * the given widgets. The message constructor marks failure with an error and an empty widget list,
 * so Widgets is set on both paths.
 */
using System.Collections.Generic;
using MediatR;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class WidgetsRefreshedEvent : INotification
{
    public string?               ErrorMessage { get; }
    public bool                  IsSuccess    { get; }
    public IReadOnlyCollection<Widget> Widgets { get; }

    public WidgetsRefreshedEvent(IReadOnlyCollection<Widget> widgets)
    {
        IsSuccess = true;
        Widgets   = widgets;
    }

    public WidgetsRefreshedEvent(string errorMessage)
    {
        IsSuccess    = false;
        ErrorMessage = errorMessage;
        Widgets      = [];
    }
}
