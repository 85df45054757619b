/*
 * Two rejection requests: an automatic one needs a failure reason, while a user one may omit its
 * reason through Maybe.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

namespace Ixtarex.Toolbar.Client.UseCases.RejectDocument;

public record RejectAutomaticDocumentRequest(MessageId MessageId, AutomatedImportFailureReason Reason);
public record RejectDocumentRequest(MessageId MessageId, Maybe<string> Reason);
