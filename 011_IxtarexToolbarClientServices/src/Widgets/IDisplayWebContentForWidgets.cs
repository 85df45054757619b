/*
 * Shows a widget's web content at a launch URI for a user, optionally tied to a local patient
 * instance.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public interface IDisplayWebContentForWidgets
{
    Task DisplayAsync(ToolbarUserPrincipal user, Uri launchUri, Widget widget, Maybe<LocalPatientInstance> localSubjectDetails, CancellationToken cancellationToken);
}
