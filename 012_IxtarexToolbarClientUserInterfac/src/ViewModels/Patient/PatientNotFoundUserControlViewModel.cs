/*
 * Holds the patient-not-found label text, loaded from the resource strings when constructed and
 * replaceable afterwards.
 */
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;

public class PatientNotFoundUserControlViewModel
{
    public string LabelText { get; set; }

    public PatientNotFoundUserControlViewModel()
    {
        LabelText = Resources.PreviewMessagePatientNotFoundText;
    }
}
