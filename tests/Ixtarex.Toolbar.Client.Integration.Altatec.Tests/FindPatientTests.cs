/*
 * Checks patient search by NHS number against the desktop data. A known number returns that
 * patient, an unknown one succeeds with no value, and a local patient identifier is refused with
 * the not-NHS-number message. Query builds the identifier, NHS number by default, for third party
 * "acme".
 */
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

public class FindPatientTests
{
    private static FindDemographicsQuery Query(string value, ExternalPatientIdentifierType type = ExternalPatientIdentifierType.NhsNumber) =>
        new(new ExternalPatientIdentifier(value, type), new ThirdPartyIdentifier("acme"));

    [Fact]
    public async Task A_patient_is_found_by_NHS_number_once_and_not_found_otherwise()
    {
        await using var host = await AltatecHost.StartAsync();
        var user = await host.LogInAsync();
        var acme = new ThirdPartyContext("acme");

        var found = await host.Connection.FindDemographicsAsync(user, acme, Query("9434765870"));
        Assert.True(found.IsSuccess, found.Error);
        Assert.Equal("3002", found.Value.Value.Id.Value);
        Assert.Equal("Jones", found.Value.Value.LastName.Value.Value);

        var none = await host.Connection.FindDemographicsAsync(user, acme, Query("9999999999"));
        Assert.True(none.IsSuccess, none.Error);
        Assert.True(none.Value.HasNoValue);

        // Only the NHS number type is accepted, so a valid local id still gives this error.
        var local = await host.Connection.FindDemographicsAsync(user, acme, Query("3001", ExternalPatientIdentifierType.LocalPatient));
        Assert.Equal(Resources.Resources.FindPatientQueryInputNotNhsNumber, local.Error);
    }
}
