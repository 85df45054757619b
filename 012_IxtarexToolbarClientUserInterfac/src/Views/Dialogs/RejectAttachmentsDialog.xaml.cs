/*
 * Asks for a reason for rejecting attachments, starting from optional reason text. It accepts a
 * missing patient and falls back to a resource name. Whether one or several attachments are
 * involved chooses the title, body and placeholder texts. Data is bound directly from the window's
 * own properties.
 */
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Properties;

namespace Ixtarex.Toolbar.Client.UserInterface.Views.Dialogs;

public partial class RejectAttachmentsDialog : MetroWindow
{
    public string PatientName { get; set; }
    public string BodyString { get; }
    public string PlaceHolderString { get; } 
    public ExternalPatientIdentifier PatientIdentifier { get; set; }
    public string Reason { get; set; }
    
    public RejectAttachmentsDialog(LocalPatientInstance? patient, bool isMultiple = false,
        string? initialReasonText = null)
    {
        this.InitializeComponent();
        // A null patient gives the resource's unknown-patient name instead of throwing.
        this.PatientName = patient?.GetDisplayName() ?? RejectAttachmentsResource.UnknownPatientName;
        // The identifier is null when the patient is missing, its identifier list is null, or the
        // list is empty.
        PatientIdentifier = patient?.ExternalIdentifiers?.FirstOrDefault();
        // Reason is never null after construction. With no initial text it starts as an empty
        // string.
        Reason = initialReasonText ?? string.Empty;
        

        // isMultiple selects the title, body and placeholder from matching resource entries, so
        // all three describe the same case.
        this.Title = isMultiple
            ? RejectAttachmentsResource.RejectMultipleImportDialogTitle
            : RejectAttachmentsResource.RejectSingleImportDialogTitle;
        this.BodyString = isMultiple ? RejectAttachmentsResource.RejectMultipleImportDialogText : RejectAttachmentsResource.RejectSingleImportDialogText;
        this.PlaceHolderString = isMultiple ? RejectAttachmentsResource.RejectImportMultipleDialogReasonPlaceholder : RejectAttachmentsResource.RejectImportSingleDialogReasonPlaceholder;
        this.DataContext = this;
        
    }

    private void BtnDialogOk_OnClick(object sender, RoutedEventArgs e)
    {
        // Returns true from ShowDialog, so the caller can read Reason and PatientIdentifier
        // afterwards.
        this.DialogResult = true;
    }
}
