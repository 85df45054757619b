using FluentValidation;

namespace Ixtarex.Toolbar.Client.Registration;

/// <summary>
/// The data required to complete the registration process with a given service plane.
/// </summary>
public class RegistrationRequest
{
    /// <summary>
    /// The first portion of the security code provided to authenticate with the service plane.
    /// </summary>
    public required string Key1 { get; init; }

    /// <summary>
    /// The second portion of the security code provided to authenticate with the service plane.
    /// </summary>
    public required string Key2 { get; init; }

    /// <summary>
    /// The organization code which is used later on to determine tenant security.
    /// </summary>
    public required string OrganisationCode { get; init; }
}

/// <summary>
/// Validates an instance of <see cref="RegistrationRequest"/>.
/// </summary>
internal class RegistrationRequestValidator : AbstractValidator<RegistrationRequest>
{
    /// <summary>
    /// Only emptiness is checked; whitespace-only or malformed codes still reach the server, which
    /// is left to reject them.
    /// </summary>
    public RegistrationRequestValidator()
    {
        RuleFor(x => x.Key1)
            .NotEmpty();

        RuleFor(x => x.Key2)
            .NotEmpty();

        RuleFor(x => x.OrganisationCode)
            .NotEmpty();
    }
}
