/*
 * Narrows a downloaded widget list to the widgets the client can show. Widgets that need neither
 * patient nor user data always pass. Each other widget passes only when the credential checker
 * confirms support for its third-party supplier. Two shortcuts return the input collection itself
 * without copying it: an empty list, and a list in which no widget needs data, so the checker is
 * never called for those.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.Services.Widgets;

public class WidgetCredentialBasedFilter : IFilterDownloadedWidgets
{
    #region Fields

    private IVerifySupportedSystemSupplier _credentialChecker;
    private ILogger<WidgetCredentialBasedFilter> _logger;

    #endregion

    #region Constructors

    public WidgetCredentialBasedFilter(
        IVerifySupportedSystemSupplier credentialChecker,
        ILogger<WidgetCredentialBasedFilter> logger)
    {
        _credentialChecker = credentialChecker;
        _logger = logger;
    }

    #endregion

    #region Methods

    public Task<IReadOnlyCollection<Widget>> FilterAsync(
        IReadOnlyCollection<Widget> widgets,
        CancellationToken cancellationToken)
    {
        if (widgets.Count == 0)
        {
            _logger.LogDebug("No widgets provided to filter, returning the provided empty collection");
            return Task.FromResult(widgets);
        }

        // Comparing the count of widgets that need no data with the total shows whether any check
        // is needed. For example, 4 widgets with 4 needing no data take the shortcut, while 4 with
        // 3 go to DoFilterAsync.
        var notRequiringDataCount = widgets.Count(x => !WidgetRequiresData(x));
        var allNotRequiringPatientData = notRequiringDataCount == widgets.Count;
        if (allNotRequiringPatientData)
        {
            _logger.LogDebug(
                "Skipping widget credentials check in filter as all `{Count}` widgets require no data from the PAS",
                notRequiringDataCount);
            
            return Task.FromResult(widgets);
        }

        return DoFilterAsync(widgets, cancellationToken);
    }

    private async Task<IReadOnlyCollection<Widget>> DoFilterAsync(IReadOnlyCollection<Widget> widgets, CancellationToken cancellationToken)
    {
        // Widgets are checked one at a time, in input order, and the result keeps that order. For
        // example, A (no data), B (needs data, supplier unsupported) and C (needs data, supported)
        // give A, C. Two widgets from the same supplier are each checked separately.
        var result = new List<Widget>(widgets.Count);
        foreach (var widget in widgets)
        {
            await AddIfNeededAsync(result, widget, cancellationToken).ConfigureAwait(false);
        }
        return result.AsReadOnly();
    }

    private async Task AddIfNeededAsync(List<Widget> accumulator, Widget widget, CancellationToken cancellationToken)
    {
        var requiresDataFromPas = WidgetRequiresData(widget);
        if (!requiresDataFromPas)
        {
            _logger.LogDebug(
                "Widget `{WidgetName}` does not require data from PAS, " +
                "skipping credentials check and including widget to display",
                widget.Name);

            accumulator.Add(widget);
            return;
        }
        
        var shouldInclude = await CheckIfHaveCredentialsForWidgetAsync(widget, cancellationToken)
                                .ConfigureAwait(false);
        
        if (shouldInclude)
        {
            _logger.LogDebug("Credentials check successfully passed for widget `{WidgetName}`, adding to the list to display", widget.Name);

            accumulator.Add(widget);
        }
        else
        {
            _logger.LogWarning(
                "Widget with id `{WidgetId}` and name `{WidgetName}` was not added to the toolbar because " +
                "no credentials were found for the widget supplier `{WidgetSupplier}`",
                widget.Id.Value,
                widget.Name.Value,
                widget.ThirdParty.Value);
        }
    }

    private Task<bool> CheckIfHaveCredentialsForWidgetAsync(Widget widget, CancellationToken cancellationToken)
    {
        // The check depends only on the supplier value; the widget's id and name play no part in
        // it.
        var context = new ThirdPartyContext(widget.ThirdParty.Value);
        return _credentialChecker.VerifySupportedSystemSupplierAsync(context, cancellationToken);
    }

    private static bool WidgetRequiresData(Widget widget) =>
        widget.Requirements.RequiresPatientData || widget.Requirements.RequiresUserData;

    #endregion
}
