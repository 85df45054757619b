/*
 * Flags whether a widget needs user data or patient data; web messaging defaults to false when
 * omitted.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client;
public record WidgetRequirements(bool RequiresUserData, bool RequiresPatientData, bool RequiresWebMessaging = false)
{
}
