/*
 * Models how far a user has accepted the end-user licence. Because the constructor is private, the
 * three factory methods fix the only flag combinations that can exist. Each status carries the
 * current agreement, so a later accept call knows which version to send.
 */
namespace Ixtarex.Toolbar.Client.UseCases.Login;

public class LicenseAgreementStatus
{
    public bool IsCurrentLicenseAccepted {get;}
    public bool HasAcceptedOldLicenseVersion { get; }

    public CurrentLicenseAgreement CurrentLicense { get; }
    
    /// <summary>
    /// Private so callers must use the factories; for example, "current accepted but no old
    /// acceptance" can never be built.
    /// </summary>
    private LicenseAgreementStatus(
        bool isCurrentLicenseAccepted,
        bool hasAcceptedOldLicenseVersion,
        CurrentLicenseAgreement currentLicense
    )
    {
        IsCurrentLicenseAccepted = isCurrentLicenseAccepted;
        HasAcceptedOldLicenseVersion = hasAcceptedOldLicenseVersion;
        CurrentLicense = currentLicense;
    }

    public static LicenseAgreementStatus NeverAccepted(CurrentLicenseAgreement currentLicense)
    {
        return new LicenseAgreementStatus(
            isCurrentLicenseAccepted: false,
            hasAcceptedOldLicenseVersion: false,
            currentLicense: currentLicense
        );
    }

    public static LicenseAgreementStatus HistoricVersionAccepted(
        CurrentLicenseAgreement currentLicense
    )
    {
        return new LicenseAgreementStatus(
            isCurrentLicenseAccepted: false,
            hasAcceptedOldLicenseVersion: true,
            currentLicense: currentLicense
        );
    }

    /// <summary>
    /// Sets both flags true, so HasAcceptedOldLicenseVersion alone does not mean that only an
    /// outdated version was accepted.
    /// </summary>
    public static LicenseAgreementStatus CurrentVersionAccepted(
        CurrentLicenseAgreement currentLicense
    )
    {
        return new LicenseAgreementStatus(
            isCurrentLicenseAccepted: true,
            hasAcceptedOldLicenseVersion: true,
            currentLicense: currentLicense
        );
    }
}

/// <summary>
/// Pairs a Guid for the agreement with the Uri of its content; LoginUseCase sends this record to
/// the licence service on acceptance.
/// </summary>
public record CurrentLicenseAgreement(Guid Value, Uri ContentLocation);
