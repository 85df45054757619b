/*
 * Record holding a current-patient-id call's result, number, error and outcome.
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;

public record GetCurrentPatientIdResult(
    object? Result,
    int Number,
    string? Error,
    int Outcome);
