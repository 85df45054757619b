/*
 * Thin records wrap each patient detail so values of different meaning are separate types.
 */
namespace Ixtarex.Toolbar.Client;

public record Title(string Value)
{
    public override string ToString() => Value;

    /// <summary>
    /// Lets a Title be passed wherever a string is expected.
    /// </summary>
    public static implicit operator string(Title value) => value.Value;
}
public record DateOfBirth(DateOnly Value);
public record DateOfDeath(DateOnly Value);
public record AddressLine(string Value);
public record PostalCode(string Value);

public record EmailAddress(string Value);

public record TelephoneNumber(string Value);
