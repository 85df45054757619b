/*
 * Record holding a file-record call's result, error text and outcome code.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;

public record FileRecordResult(object? Result,
    string? Error,
    int Outcome);
