/*
 * Pairs an identifier string with its OrganisationIdType; two instances are equal only when both
 * parts match.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;
public record OrganisationId(string Value, OrganisationIdType IdentifierType)
{
}
