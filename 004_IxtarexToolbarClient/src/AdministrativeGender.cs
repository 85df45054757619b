/*
 * Gender values for a person, with Male as the default zero value.
 */
namespace Ixtarex.Toolbar.Client;

public enum AdministrativeGender
{
    Male,
    Female,
    Other,
    Unknown
}
