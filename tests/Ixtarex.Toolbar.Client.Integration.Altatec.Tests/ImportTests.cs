/*
 * Files documents into the ALTATEC desktop through the connection's ExecuteAsync and checks what
 * host.Desktop.Filed recorded. It covers manual imports to a local patient id and automatic
 * imports matched by NHS number. Attachments writes a letter and a file typed as a consultation
 * into a new temp folder on each call. The assertions show that the letter becomes the filed
 * Document and the consultation's text becomes its Comment. A desktop file with a changed access
 * key leads to access denied, with nothing filed.
 */
using System.IO.Abstractions;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Tests;

public class ImportTests
{
    private static readonly ThirdPartyContext Acme = new("acme");
    private static readonly Sender AcmeLtd = new("Acme Ltd", "acme");

    private static List<ImportAttachment> Attachments()
    {
        // Every call creates a folder of its own, so attachments from separate imports never share
        // a path.
        var folder = Directory.CreateTempSubdirectory("altatec-import").FullName;
        File.WriteAllText(Path.Combine(folder, "letter.txt"), "Dear Doctor, your patient was discharged today.");
        File.WriteAllText(Path.Combine(folder, "consultation.txt"), "Seen on the ward; no follow-up needed.");
        var files = new FileSystem().FileInfo;
        return [new(files.New(Path.Combine(folder, "letter.txt")), "text/plain"),
                new(files.New(Path.Combine(folder, "consultation.txt")), "text/vnd.ixtarex.conneqt.consultation")];
    }

    private static ImportDocumentMetaData Manual(string patientId) =>
        new(DateTimeOffset.UtcNow, new MessageId("m-1"), new LocalPatientInstanceId(patientId, "LocalId"), AcmeLtd, new MessageTopic("Discharge summary"), Maybe<string>.None);

    private static AutomaticImportDocumentMetaData Automatic(string nhsNumber) =>
        new(DateTimeOffset.UtcNow, new MessageId("im-1"), new ExternalPatientIdentifier(nhsNumber, ExternalPatientIdentifierType.NhsNumber), AcmeLtd, new MessageTopic("Blood pressure reading"), Maybe<string>.None);

    [Fact]
    public async Task A_document_is_filed_into_the_open_record_with_the_servers_encounter_XML()
    {
        await using var host = await AltatecHost.StartAsync();
        var user = await host.LogInAsync();
        var attachments = Attachments();

        // One coded data item, 72.5 kg, goes along with the attachments.
        var outcome = await host.Connection.ExecuteAsync(user, Acme, Manual("3001"), attachments,
            [new CodedDataItemDetail("27113001", 72.5m, "kg", null)], CancellationToken.None);

        Assert.Equal(ImportDocumentStatus.Success, outcome.Status);
        var filed = Assert.Single(host.Desktop.Filed);
        Assert.Equal("3001", filed.PatientId);
        Assert.Equal("Discharge summary", (string?)filed.Xml.Attribute("topic"));
        Assert.Equal("letter.txt", (string?)filed.Xml.Element("Document")?.Attribute("fileName"));
        Assert.Equal("Seen on the ward; no follow-up needed.", (string?)filed.Xml.Element("Comment"));
        // AttachmentPath is the attachments' folder with a trailing separator, e.g.
        // "/tmp/altatec-importAB12" becomes "/tmp/altatec-importAB12/".
        Assert.Equal(attachments[0].SourceFile.DirectoryName + Path.DirectorySeparatorChar, filed.AttachmentPath);
    }

    [Fact]
    public async Task An_automatic_import_files_by_NHS_number_and_asks_the_user_when_no_patient_matches()
    {
        await using var host = await AltatecHost.StartAsync();
        var user = await host.LogInAsync();

        var outcome = await host.Connection.ExecuteAsync(user, Acme, Automatic("9434765870"), Attachments(), [], CancellationToken.None);
        Assert.Equal(AutomaticImportDocumentStatus.Success, outcome.Status);
        Assert.Equal("3002", Assert.Single(host.Desktop.Filed).PatientId);

        outcome = await host.Connection.ExecuteAsync(user, Acme, Automatic("9999999999"), Attachments(), [], CancellationToken.None);
        // An unmatched NHS number is not an error outcome; it reports that the user must be asked.
        // The Single check below confirms nothing more was filed.
        Assert.Equal(AutomatedImportFailureReason.UserPromptRequired, outcome.AutomatedImportFailureReason);
        Assert.Single(host.Desktop.Filed);
    }

    [Fact]
    public async Task A_wrong_access_password_is_access_denied_and_nothing_is_filed()
    {
        var desktopFile = Path.GetTempFileName();
        // Replaces the key text in a copy of the default desktop.xml; the host then copies this
        // file into its own folder.
        File.WriteAllText(desktopFile, File.ReadAllText("desktop.xml").Replace("acme-altatec-key", "another-key"));
        await using var host = await AltatecHost.StartAsync(desktopFile: desktopFile);
        var user = await host.LogInAsync();

        var outcome = await host.Connection.ExecuteAsync(user, Acme, Manual("3001"), Attachments(), [], CancellationToken.None);

        Assert.Equal(Resources.Resources.AltatecPartnerApiOutcomeAccessDenied, outcome.UserFacingMessage);
        Assert.Empty(host.Desktop.Filed);
    }
}
