/*
 * Checks JwtAccessTokenSettings during options validation. It collects every failing rule, so one
 * result lists all the problems, and it does not use the options name.
 */
#nullable enable
using Microsoft.Extensions.Options;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

/// <summary>
/// Validator class for <see cref="JwtAccessTokenSettings" />.
/// </summary>
public class JwtAccessTokenSettingsValidator : IValidateOptions<JwtAccessTokenSettings>
{
    /// <inheritdoc />
    public ValidateOptionsResult Validate(string? name, JwtAccessTokenSettings options)
    {
        var results = new List<string>();

        if (string.IsNullOrWhiteSpace(options.IssuerName))
            results.Add("IssuerName must have a value");

        if (string.IsNullOrWhiteSpace(options.Audience))
            results.Add("Audience must have a value");

        // A zero or negative lifetime fails. For example, an empty IssuerName together with a zero
        // Lifetime gives two messages.
        if (options.Lifetime <= TimeSpan.Zero)
            results.Add("Lifetime must have a value greater than zero");

        return results.Any() ? ValidateOptionsResult.Fail(results) : ValidateOptionsResult.Success;
    }
}
