using Ardalis.GuardClauses;
using FluentValidation;

namespace Ixtarex.Toolbar.Client.Registration;

/// <summary>
/// Extensions for guard clauses in order to protect various classes from bad input and to fail ASAP.
/// 
/// Guard clauses are currently being used as it make no sense to continue the registration process
/// as if the input to the registration process is invalid.
/// </summary>
public static class GuardClauseExtensions
{
    /// <summary>
    /// Validates the <paramref name="input"/> if not <c>null</c> using the
    /// specified <paramref name="validator"/>.
    /// </summary>
    public static T Invalid<T>(this IGuardClause guardClause, T input, IValidator<T> validator)
    {
        // A missing validator is a caller bug and throws even when the input is null; a null input
        // itself passes through unchecked, so callers needing non-null must guard separately.
        Guard.Against.Null(validator);

        if (input is not null)
        {
            // Throws a FluentValidation ValidationException listing every failed rule rather than
            // returning a result.
            validator.ValidateAndThrow(input);
        }

        return input;
    }
}
