/*
 * Records an audit entry when a user logs in. It loads the machine registration credentials and
 * builds a TOOLBAR_USER_LOGIN audit event from the user's local system identity and organisation.
 * When credentials exist, their client ID is added. Every exception is logged and swallowed, so a
 * failed audit does not propagate to the login event publisher.
 */
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Auditing;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Metrics;

public class UserLoginEventHandler : INotificationHandler<UserLoginEvent>
{
  private readonly IAuditEventService _auditEventService;
  private readonly IRegistrationService _registrationService;
  private readonly ILogger<UserLoginEventHandler> _logger;

  public UserLoginEventHandler(IAuditEventService auditEventService, IRegistrationService registrationService, ILogger<UserLoginEventHandler> logger)
  {
    _auditEventService = auditEventService;
    _registrationService = registrationService;
    _logger = logger;
  }

  public async Task Handle(UserLoginEvent notification, CancellationToken cancellationToken)
  {
    try
    {
      // Credentials come back as a Maybe; an unregistered machine still gets an audit event, just
      // without the client ID.
      var registrationResult = await _registrationService.GetMachineCredentialsAsync(cancellationToken);
      var auditEvent = CreateAuditEvent(notification.User, registrationResult);
      // A null event means there was no local system identity, so nothing is saved.
      if (auditEvent is not null)
      {
        await _auditEventService.SaveAsync(notification.User, auditEvent, cancellationToken).ConfigureAwait(false);
      }
    }
    catch (Exception exc)
    {
      _logger.LogError(exc, "Failed to save user login audit event");
    }
  }

  private AuditEvent? CreateAuditEvent(Authentication.ToolbarUserPrincipal user, Maybe<MachineCredentials> machineCredentials)
  {
    var userIdentity = user.LocalSystemUserIdentity;
    // Without a local system identity there is no username or organisation to record, so a warning
    // is logged and no audit event is created.
    if (userIdentity is null)
    {
      _logger.LogWarning("Received UserLoginEvent without a local system user");
      return null;
    }

    // The username also serves as the event's supplied id.
    var auditEvent = new AuditEvent("TOOLBAR_USER_LOGIN", "Toolbar Desktop Client User Logged In")
    {
      SuppliedId = userIdentity.UserName.Value
    };

    auditEvent.AddEventData("Username", userIdentity.UserName.Value);
    auditEvent.AddEventData("Organisation Name", userIdentity.Organisation.Name.Value);
    auditEvent.AddEventData("Organisation Identifier Type", userIdentity.Organisation.Identifier.IdentifierType.Value);
    auditEvent.AddEventData("Organisation Identifier Value", userIdentity.Organisation.Identifier.Value);
    // Added only when the machine has registration credentials.
    if (machineCredentials.HasValue)
    {
      auditEvent.AddEventData("Registration Client ID", machineCredentials.Value.ClientId);
    }
    return auditEvent;
  }
}
