/*
 * Declares no members, so an instance holds no state or behaviour.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;

public class PatientSearchInProgressUserControlViewModel
{
}
