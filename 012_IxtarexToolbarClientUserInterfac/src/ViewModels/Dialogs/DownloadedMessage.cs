/*
 * Row record for the document list, pairing the display fields with the full available message
 * used for preview.
 */
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public record DownloadedMessage(DateTimeOffset EffectiveTime, string SenderOrganisationName, ExternalPatientIdentifier ExternalPatientIdentifier, string Summary, AvailableMessage Message);
