/*
 * Notification that importing a pre-approved message into a patient record failed, carrying the
 * message and the patient.
 */
using Ardalis.GuardClauses;
using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public class PreApprovedMessageImportedIntoPatientRecordFailureEvent : INotification
{
	public AvailableMessage Message { get; }
	public LocalPatientInstance Patient { get; }

	public PreApprovedMessageImportedIntoPatientRecordFailureEvent(AvailableMessage message,
																   LocalPatientInstance patient)
	{
		// A null message or patient throws here, so handlers can read both properties.
		Message = Guard.Against.Null(message);
		Patient = Guard.Against.Null(patient);
	}
}
