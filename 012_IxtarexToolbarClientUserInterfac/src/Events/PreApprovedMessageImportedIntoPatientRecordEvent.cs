/*
 * Notification that a pre-approved message was imported into a patient record. It carries the
 * message, the patient and an optional text about a user action. Both constructors reject a null
 * message or a null patient.
 */
using CSharpFunctionalExtensions;

using Ardalis.GuardClauses;

using MediatR;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.Events;

public class PreApprovedMessageImportedIntoPatientRecordEvent : INotification
{
	public AvailableMessage Message { get; }
	public LocalPatientInstance Patient { get; }

	public Maybe<String> UserActionRequiredMessage { get; }

	public PreApprovedMessageImportedIntoPatientRecordEvent(AvailableMessage message,
															LocalPatientInstance patient)
	{
		Message = Guard.Against.Null(message);
		Patient = Guard.Against.Null(patient);
		// None means that no user action text was given.
		UserActionRequiredMessage = Maybe<String>.None;
	}

	public PreApprovedMessageImportedIntoPatientRecordEvent(AvailableMessage message,
															LocalPatientInstance patient,
															Maybe<String> userActionRequiredMessage): this(message, patient) 
	{
		UserActionRequiredMessage = userActionRequiredMessage;
	}
}
