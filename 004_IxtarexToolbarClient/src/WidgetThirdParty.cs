/*
 * Wraps a widget's third-party string as a record compared by value.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;
public record WidgetThirdParty(string Value)
{
}
