/*
 * Holds a third-party identifier string as a record compared by value.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;
public record ThirdPartyContext(string ThirdPartyIdentifier)
{
}
