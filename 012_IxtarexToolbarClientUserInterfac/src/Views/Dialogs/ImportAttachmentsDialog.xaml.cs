/*
 * Asks whether to import attachments for one patient. Its title and body text are chosen by
 * whether one or several attachments are involved. The patient's display name and first external
 * identifier are bound directly from the window.
 */
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class ImportAttachmentsDialog : MetroWindow
{
    public string Body { get; }
    public string PatientName { get; }
    public ExternalPatientIdentifier PatientIdentifier { get; set; }
    
    public ImportAttachmentsDialog(LocalPatientInstance patient, bool hasMultiple = false)
    {
        this.InitializeComponent();
        PatientName = patient.GetDisplayName();
        // FirstOrDefault leaves the identifier null when the patient has no external identifiers.
        PatientIdentifier = patient.ExternalIdentifiers.FirstOrDefault();
        
        // hasMultiple picks the title and body together from the same resource pair, so the two
        // always agree.
        this.Title = hasMultiple ? ImportAttachmentResource.MultipleTitle : ImportAttachmentResource.SingleTitle;
        this.Body = hasMultiple ? ImportAttachmentResource.MultipleBody : ImportAttachmentResource.SingleBody;
        this.DataContext = this;
    }

    private void BtnDialogOk_OnClick(object sender, RoutedEventArgs e)
    {
        // With ShowDialog, this closes the window and returns true.
        this.DialogResult = true;
    }
}
