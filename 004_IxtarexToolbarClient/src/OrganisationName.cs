/*
 * Wraps an organisation name string as a record compared by value.
 */
namespace Ixtarex.Toolbar.Client;
public record OrganisationName(string Value)
{
}
