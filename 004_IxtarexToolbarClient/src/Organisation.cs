/*
 * Pairs an organisation identifier with its name in one record compared by value.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;
public record Organisation(OrganisationId Identifier, OrganisationName Name)
{
}
