/*
 * Value record wrapping one third-party identifier string, compared by value.
 */
namespace Ixtarex.Toolbar.Client
{
    public record ThirdPartyIdentifier(string Value);
}
