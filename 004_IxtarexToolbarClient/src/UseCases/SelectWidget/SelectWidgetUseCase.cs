/*
 * Handles a user picking a widget. It needs a logged-in user first. Only when the widget's
 * requirements call for patient data does it fetch the current subject for the widget's third
 * party and ask the user to confirm sharing it. It then asks the display service to show the
 * widget, with that subject or with None. Any step can stop the flow with a
 * SelectWidgetUseCaseError carrying a reason, and display failures are mapped by enum name onto
 * that reason type, falling back to Unknown.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using Ixtarex.Toolbar.Client.Authentication;

using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget;

public class SelectWidgetUseCase
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IDisplayThirdPartySystem _thirdPartySystemDisplay;

    private readonly IGetCurrentSubjectData _subjectAccessor;
    private readonly IConfirmTransferOfSubjectData _dataTransferConfirmation;
    private readonly ILogger<SelectWidgetUseCase> _logger;

    public SelectWidgetUseCase(
        ILoggedInUserStore userPrincipalProvider,
        IGetCurrentSubjectData subjectAccessor,
        IConfirmTransferOfSubjectData dataTransferConfirmation,
        IDisplayThirdPartySystem thirdPartySystemDisplay,
        ILogger<SelectWidgetUseCase> logger
    )
    {
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider);
        _subjectAccessor = Guard.Against.Null(subjectAccessor);
        _dataTransferConfirmation = Guard.Against.Null(dataTransferConfirmation);
        _thirdPartySystemDisplay = Guard.Against.Null(thirdPartySystemDisplay);
        _logger = Guard.Against.Null(logger);
    }

    /// <summary>
    /// On success the same widget comes back. Failures from each dependency are returned as
    /// results, and the null guard is the one explicit throw here.
    /// </summary>
    public async Task<Result<Widget, SelectWidgetUseCaseError>> ExecuteAsync(
        Widget widget,
        CancellationToken cancellationToken 
    )
    {
        Guard.Against.Null(widget);
        _logger.LogDebug("Begin SelectWidgetUseCase for widget {Widget}", widget.Id);

        // Disposed on return, so the activity covers subject lookup, confirmation and display.
        using var activity = CoreTelemetry.ActivitySource
                            .StartActivity(nameof(SelectWidgetUseCase))
                            .WithAuditCorrelationId();

        var userResult = _userPrincipalProvider.GetUserPrincipal();
        if (userResult.IsFailure)
        {
            // Without a principal no lookup, confirmation or display is attempted.
            return CreateFailure(SelectWidgetUseCaseFailureReason.NoCurrentUser);
        }
        var user = userResult.Value;

        var getSubjectDataResult = await GetSubjectDataIfRequiredAsync(user, widget, cancellationToken)
                                            .ConfigureAwait(false);
        if (getSubjectDataResult.IsFailure)
        {
            _logger.LogInformation("SelectWidgetUseCase aborted with result {Result}", getSubjectDataResult.Error);
            // ConvertFailure keeps the same SelectWidgetUseCaseError and only retypes the result
            // from Maybe<LocalPatientInstance> to Widget.
            return getSubjectDataResult.ConvertFailure<Widget>();
        }

        // The subject passed here is None when the widget needs no patient data, and a confirmed
        // subject otherwise.
        var displayResult = await _thirdPartySystemDisplay
                                    .DisplayAsync(user, widget, getSubjectDataResult.Value, cancellationToken)
                                    .ConfigureAwait(false);
        if (displayResult.IsFailure)
        {
            _logger.LogInformation(
                    "SelectWidgetUseCase aborted as attempt to display widget content returned {Result}", 
                    displayResult.Error
                );
            // This goes through the DisplayWidgetFailureReason overload, which translates the
            // reason by name.
            return CreateFailure(displayResult.Error);
        }

        _logger.LogDebug("Completed SelectWidgetUseCase for widget {@Widget}", widget);

        return Result.Success<Widget, SelectWidgetUseCaseError>(widget);
    }

    /// <summary>
    /// Success carries None when no patient data is needed, or the subject once the user has
    /// confirmed the transfer. Every other outcome is a failure with its own reason.
    /// </summary>
    private async Task<Result<Maybe<LocalPatientInstance>, SelectWidgetUseCaseError>> GetSubjectDataIfRequiredAsync(
        ToolbarUserPrincipal user,
        Widget widget,
        CancellationToken cancellationToken
    )
    {
        _logger.LogDebug("Begin GetSubjectDataIfRequiredAsync for widget {Widget}", widget.Id);

        var subject = Maybe<LocalPatientInstance>.None;

        // Returning here means widgets without patient data never query the local system or prompt
        // the user.
        if (!widget.Requirements.RequiresPatientData)
        {
            _logger.LogInformation("Bypassing subject access as widget {Widget} does not require subject data", widget.Id);
            return Result.Success<Maybe<LocalPatientInstance>, SelectWidgetUseCaseError>(subject);
        }

        _logger.LogDebug("Retrieving current subject as widget {Widget} requires subject data", widget.Id.Value);
        // The query is made per third party: the widget's ThirdParty value is passed in as a
        // ThirdPartyContext.
        var subjectQueryResult = await _subjectAccessor.GetCurrentSubjectAsync(
                user,
                new ThirdPartyContext(widget.ThirdParty.Value),
                cancellationToken
            )
            .ConfigureAwait(false);

        if (!subjectQueryResult.IsSuccess)
        {
            _logger.LogError(
                "Unable to complete subject retrieval for widget {Widget} local query resulted in error {Error}",
                widget.Id,
                subjectQueryResult.Error
            );

            // The query's error text is kept as the failure message; the other reasons here carry
            // none.
            return CreateGetSubjectFailure(SelectWidgetUseCaseFailureReason.LocalSystemAccessFailed, subjectQueryResult.Error);
        }

        subject = subjectQueryResult.Value;
        // A successful query can still find no subject. That case fails as NoSubjectRecordFound,
        // so display never gets None for a widget that needs patient data.
        if (subject.HasNoValue)
        {
            _logger.LogInformation(
                "Unable to complete subject retrieval for widget {Widget} as no subject record was found",
                widget.Id
            );
            return CreateGetSubjectFailure(SelectWidgetUseCaseFailureReason.NoSubjectRecordFound);
        }


        _logger.LogDebug(
            "Successfully retrieved subject with local id {SubjectId} for widget {Widget}, requesting data share confirmation",
            subject.Value.Id.Value,
            widget.Id
        );
        // Confirmation is only requested after a subject exists, so the user is asked about a
        // specific record.
        var dataTransferConfirmationResult = await _dataTransferConfirmation
                                                        .ConfirmSubjectDataTransferAsync(
                                                            user,
                                                            subject.Value,
                                                            widget,
                                                            cancellationToken
                                                        )
                                                        .ConfigureAwait(false);

        // Any false confirmation maps to UserDeclinedDataTransfer and stops before display.
        if (!dataTransferConfirmationResult)
        {
            _logger.LogInformation(
                "Unable to complete subject retrieval as user rejected sharing data for subject {SubjectId} with widget {Widget}",
                subject.Value.Id.Value,
                widget.Id
            );

            return CreateGetSubjectFailure(SelectWidgetUseCaseFailureReason.UserDeclinedDataTransfer);
        }

        _logger.LogDebug(
            "Completed GetSubjectDataIfRequiredAsync for widget {Widget} resulting in subject {SubjectId}", 
            widget.Id, 
            subject.Value.Id.Value
        );

        return Result.Success<Maybe<LocalPatientInstance>, SelectWidgetUseCaseError>(subject);
    }

    /// <summary>
    /// Wraps a reason and an optional message in the failure type ExecuteAsync returns;
    /// CreateGetSubjectFailure does the same for the subject step's result type.
    /// </summary>
    private static Result<Widget, SelectWidgetUseCaseError> CreateFailure(
        SelectWidgetUseCaseFailureReason reason,
        string? message = null
    ) => Result.Failure<Widget, SelectWidgetUseCaseError>(new (reason, message));

    private static Result<Maybe<LocalPatientInstance>, SelectWidgetUseCaseError> CreateGetSubjectFailure(
        SelectWidgetUseCaseFailureReason reason,
        string? message = null
    ) => Result.Failure<Maybe<LocalPatientInstance>, SelectWidgetUseCaseError>(new(reason, message));

    /// <summary>
    /// Maps a display failure onto this use case's reason enum by exact, case-sensitive member
    /// name. A DisplayWidgetFailureReason whose name also exists in
    /// SelectWidgetUseCaseFailureReason becomes that member, and any name with no match becomes
    /// Unknown.
    /// </summary>
    private static Result<Widget, SelectWidgetUseCaseError> CreateFailure(
        DisplayWidgetFailureReason reason
    )
    {
        var displayReasonParseResult = Enum.TryParse(
            typeof(SelectWidgetUseCaseFailureReason),
            reason.ToString(),
            out object? result
        );

        // Unknown is the default, so an unmatched name still yields a failure rather than an
        // exception.
        var errorReason = SelectWidgetUseCaseFailureReason.Unknown;
        if (displayReasonParseResult)
        { 
            errorReason = (SelectWidgetUseCaseFailureReason)result!;
        }

        return CreateFailure(errorReason);
    }
}
