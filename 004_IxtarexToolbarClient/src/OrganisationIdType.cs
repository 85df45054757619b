/*
 * Limits organisation id types to one accepted string, OdsOrganisationId. The constructor throws
 * for any other value, so every instance holds exactly that string. Record equality then compares
 * that private field.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using System.Diagnostics;

namespace Ixtarex.Toolbar.Client;
public record OrganisationIdType
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string value;

    public static readonly string OdsOrganisationId = "OdsOrganisationId";

    public string Value { get => value; }

    public OrganisationIdType(string value)
    {
        // The comparison is ordinal, so a null value or a difference in letter case fails the
        // check and throws ArgumentOutOfRangeException.
        if (!String.Equals(OdsOrganisationId, value, StringComparison.Ordinal))
            throw new ArgumentOutOfRangeException(nameof(value), value, "Unsupported organisation id type");
        this.value = value;
    }
}
