namespace Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;

/// <summary>
/// Explicit constructor instead of a positional record, so the matching Deconstruct below is
/// written by hand.
/// </summary>
public record FindDemographicsQuery
{
    public FindDemographicsQuery(ExternalPatientIdentifier ExternalIdentifier, ThirdPartyIdentifier ThirdPartyIdentifier)
    {
        this.ExternalIdentifier = ExternalIdentifier;
        this.ThirdPartyIdentifier = ThirdPartyIdentifier;
    }

    /// <summary>
    /// Allows a lookup for the corresponding person in the Toolbar context based on an external identifier
    /// </summary>
    public ExternalPatientIdentifier ExternalIdentifier { get; init; }

    public ThirdPartyIdentifier ThirdPartyIdentifier { get; init; }

    /// <summary>
    /// Lets callers write var (external, thirdParty) = query; it must stay in step with the two
    /// properties.
    /// </summary>
    public void Deconstruct(out ExternalPatientIdentifier ExternalIdentifier, out ThirdPartyIdentifier ThirdPartyIdentifier)
    {
        ExternalIdentifier = this.ExternalIdentifier;
        ThirdPartyIdentifier = this.ThirdPartyIdentifier;
    }
}
