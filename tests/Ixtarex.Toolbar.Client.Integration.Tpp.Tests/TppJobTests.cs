/*
 * Runs each job the desktop integration offers against its own TppHost: reading the desktop user,
 * tracking user and open-record changes, finding patients, manual and automatic document import,
 * and the connection check. The host resolves the program's services through Get and exposes the
 * desktop system's data through host.SystmOne.Data (user, open patient, refused devices, patient
 * records), which tests change in place to steer the next call. Tracking tests log in first and
 * only then start the hosted services, so there is a principal to track. They then wait on
 * host.Published. Each host is disposed at the end of its test, so no state carries over.
 */
using System.IO.Abstractions;
using System.Xml.Linq;
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Events;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Tests;

/// <summary>The TPP jobs through the services the program builds (008's proxy in front of TPP).</summary>
public class TppJobTests
{
    /// <summary>
    /// OpenNhsNumber is the record open on the desktop when a host starts, so calls that touch it
    /// stop for the user. OtherNhsNumber is a known patient whose record is not open, so imports
    /// for it are filed straight away.
    /// </summary>
    private const string OpenNhsNumber = "9434765919";
    private const string OtherNhsNumber = "9434765870";
    /// <summary>
    /// The third-party context for every lookup and import. It uses the same identifier as the
    /// queries built in Find_patient_by_nhs_number.
    /// </summary>
    private static readonly ThirdPartyContext Context = new("acme");

    [Fact]
    public async Task Login_reads_the_desktop_user_and_site()
    {
        await using var host = await TppHost.StartAsync();

        // The result is a faultable query holding a Maybe, so .Value.Value means first success,
        // then a user being present.
        var result = await host.Get<IGetCurrentLocalSystemUser>().GetLocalSystemUserAsync(CancellationToken.None);

        var user = result.Value.Value;
        Assert.Equal("asmith", user.UserName.Value);
        Assert.Equal("A81001", user.Organisation.Identifier.Value);
        Assert.Equal("Riverside Surgery", user.Organisation.Name.Value);
        Assert.Equal("Alex Smith", user.Name);
        // Reading the user also makes the organisation metadata request, and that request leaves
        // this audit entry.
        Assert.Contains("TPP GetOrganisationMetaData End", host.AuditEvents);
    }

    [Fact]
    public async Task Login_failures_carry_the_programs_messages()
    {
        await using (var unregistered = await TppHost.StartAsync(registered: false))
        {
            var result = await unregistered.Get<IGetCurrentLocalSystemUser>().GetLocalSystemUserAsync(CancellationToken.None);
            // StartsWith is used because the program's message is only the start of the error
            // text.
            Assert.StartsWith("Machine not recognised.", result.Error);
        }

        await using var host = await TppHost.StartAsync();
        // Refusing the device id this host presents makes the desktop reject the request, even
        // though the machine is registered.
        host.SystmOne.Data.RefusedDevices.Add("DEV-1");
        var refused = await host.Get<IGetCurrentLocalSystemUser>().GetLocalSystemUserAsync(CancellationToken.None);
        Assert.StartsWith("Unauthorised request to Toolbar API.", refused.Error);

        host.SystmOne.Data.RefusedDevices.Clear();
        // With the refusal cleared and no desktop user, the result is a success with no value, not
        // an error.
        host.SystmOne.Data.User = null;
        var nobody = await host.Get<IGetCurrentLocalSystemUser>().GetLocalSystemUserAsync(CancellationToken.None);
        Assert.True(nobody.IsSuccess);
        Assert.True(nobody.Value.HasNoValue);
    }

    [Fact]
    public async Task User_tracking_logs_out_when_the_desktop_user_changes()
    {
        await using var host = await TppHost.StartAsync();
        // Logging in before the hosted services start gives the user tracking a principal to end.
        await host.LogInAsync();
        await host.Host.StartAsync();

        // Editing the user name in place in the desktop's data is the change that tracking must
        // notice.
        host.SystmOne.Data.User!.Element("UserName")!.Value = "bjones";

        await host.WaitForAsync<LocalSystemUserSessionEnded>();
        // Once the session has ended, the store no longer holds a principal.
        Assert.False(host.Get<ILoggedInUserStore>().TryGetUserPrincipal(out _));
    }

    [Fact]
    public async Task Current_patient_is_the_open_record_with_its_demographics()
    {
        await using var host = await TppHost.StartAsync();
        var user = await host.LogInAsync();
        var subjects = host.Get<IGetCurrentSubjectData>();

        var patient = (await subjects.GetCurrentSubjectAsync(user, Context, CancellationToken.None)).Value.Value;
        // An NHS number comes back as the patient id under the "NhsNumber" scheme.
        Assert.Equal(new LocalPatientInstanceId(OpenNhsNumber, "NhsNumber"), patient.Id);
        Assert.Equal("Doe", patient.LastName.Value.Value);
        Assert.Equal(new DateOnly(1970, 3, 21), patient.DateOfBirth.Value.Value);
        Assert.Equal(AdministrativeGender.Female, patient.Gender.Value);
        Assert.Equal("07700 900123", patient.Phone.Value.Value);
        Assert.Equal(["12", "Park Road", "Leeds"], patient.AddressLines.Select(x => x.Value));

        // An open record whose identifier is not an NHS number comes back under the "PseudoNumber"
        // scheme and carries no external identifiers.
        host.SystmOne.Data.OpenPatient = "5f4dcc3b5aa765d61d8327deb882cf99";
        var pseudo = (await subjects.GetCurrentSubjectAsync(user, Context, CancellationToken.None)).Value.Value;
        Assert.Equal(new LocalPatientInstanceId("5f4dcc3b5aa765d61d8327deb882cf99", "PseudoNumber"), pseudo.Id);
        Assert.Empty(pseudo.ExternalIdentifiers);

        // With no open record, the result is a success with no value.
        host.SystmOne.Data.OpenPatient = null;
        var none = await subjects.GetCurrentSubjectAsync(user, Context, CancellationToken.None);
        Assert.True(none.IsSuccess);
        Assert.True(none.Value.HasNoValue);
    }

    [Fact]
    public async Task Selected_patient_tracking_publishes_each_change_of_open_record()
    {
        await using var host = await TppHost.StartAsync();
        await host.LogInAsync();
        await host.Host.StartAsync();

        // The first event is for the record that is already open when tracking starts. The
        // predicates skip any event for a different subject.
        await host.WaitForAsync<SubjectContextChangedEvent>(e => e.Subject.HasValue && e.Subject.Value.Id.Value == OpenNhsNumber);
        host.SystmOne.Data.OpenPatient = OtherNhsNumber;
        await host.WaitForAsync<SubjectContextChangedEvent>(e => e.Subject.HasValue && e.Subject.Value.Id.Value == OtherNhsNumber);
        host.SystmOne.Data.OpenPatient = null;
        await host.WaitForAsync<SubjectContextChangedEvent>(e => e.Subject.HasNoValue);

        // Exactly three events must be published: the first record, the change and the close.
        // Publishing again for an unchanged record would fail this.
        Assert.Equal(3, host.Published.OfType<SubjectContextChangedEvent>().Count());
    }

    [Fact]
    public async Task Find_patient_by_nhs_number()
    {
        await using var host = await TppHost.StartAsync();
        var user = await host.LogInAsync();
        var finder = host.Get<IFindPatients>();
        // Builds a query for one identifier of the given type, always with the same third-party
        // identifier as Context.
        FindDemographicsQuery Query(string value, ExternalPatientIdentifierType type) =>
            new(new ExternalPatientIdentifier(value, type), new ThirdPartyIdentifier("acme"));

        var found = await finder.FindDemographicsAsync(user, Context, Query(OtherNhsNumber, ExternalPatientIdentifierType.NhsNumber));
        Assert.Equal("Bloggs", found.Value.Value.LastName.Value.Value);
        // The match carries a single external identifier, and it is the NHS number that was
        // searched.
        Assert.Equal(OtherNhsNumber, found.Value.Value.ExternalIdentifiers.Single().Value);

        var missing = await finder.FindDemographicsAsync(user, Context, Query("9999999999", ExternalPatientIdentifierType.NhsNumber));
        Assert.True(missing.IsSuccess);
        Assert.True(missing.Value.HasNoValue);

        // The same number typed as a local patient identifier gives a failure, not an empty
        // success.
        var notNhs = await finder.FindDemographicsAsync(user, Context, Query(OtherNhsNumber, ExternalPatientIdentifierType.LocalPatient));
        Assert.False(notNhs.IsSuccess);
    }

    [Fact]
    public async Task Manual_import_files_the_document_and_leaves_the_open_record_to_the_user()
    {
        await using var host = await TppHost.StartAsync();
        var user = await host.LogInAsync();
        // Attachment writes a real temporary file, so the desktop can be sent its path.
        var document = Attachment("letter.pdf", "application/pdf");

        var openOutcome = await host.Get<IExecuteDocumentImport>().ExecuteAsync(user, Context,
            ManualMetaData(OpenNhsNumber), [document], [], CancellationToken.None);
        // Filing into the record open on the desktop returns UserActionRequired. The message
        // quotes the topic from ManualMetaData.
        Assert.Equal(ImportDocumentStatus.UserActionRequired, openOutcome.Status);
        Assert.Contains("'Discharge summary'", openOutcome.UserFacingMessage);

        var closedOutcome = await host.Get<IExecuteDocumentImport>().ExecuteAsync(user, Context,
            ManualMetaData(OtherNhsNumber), [document], [], CancellationToken.None);
        // A record that is not open is filed at once.
        Assert.Equal(ImportDocumentStatus.Success, closedOutcome.Status);

        // Both imports reach the patient's desktop record as one Encounter each. The document is
        // passed by its file path, not by its content.
        var filed = host.SystmOne.Data.Find("NHSNumber", OtherNhsNumber)!.Record.Single().Element("Encounter")!;
        Assert.Equal(document.SourceFile.FullName, (string?)filed.Element("Document")!.Attribute("path"));
        // leaveRecordOpen is "false" for the record that was closed and "true" for the one already
        // open.
        Assert.Equal("false", (string?)filed.Attribute("leaveRecordOpen"));
        var leftOpen = host.SystmOne.Data.Find("NHSNumber", OpenNhsNumber)!.Record.Single().Element("Encounter")!;
        Assert.Equal("true", (string?)leftOpen.Attribute("leaveRecordOpen"));
    }

    [Fact]
    public async Task Manual_import_reports_the_desktop_refusal()
    {
        await using var host = await TppHost.StartAsync();
        var user = await host.LogInAsync();

        // create: false gives a path with no file behind it.
        var outcome = await host.Get<IExecuteDocumentImport>().ExecuteAsync(user, Context,
            ManualMetaData(OtherNhsNumber), [Attachment("gone.pdf", "application/pdf", create: false)], [], CancellationToken.None);

        Assert.Equal(ImportDocumentStatus.Failure, outcome.Status);
        Assert.Contains("could not be found", outcome.UserFacingMessage);
        // The refusal is a Failure, and no encounter is added to the record.
        Assert.Empty(host.SystmOne.Data.Find("NHSNumber", OtherNhsNumber)!.Record);
    }

    [Fact]
    public async Task Automatic_import_finds_the_patient_by_nhs_number_and_files_the_document()
    {
        await using var host = await TppHost.StartAsync();
        var user = await host.LogInAsync();
        var importer = host.Get<IExecuteAutomaticDocumentImport>();
        // A consultation-note type is used so that the file's text is filed as a Note.
        var note = Attachment("note.txt", "text/vnd.ixtarex.conneqt.consultation", "Seen in clinic.");

        var filed = await importer.ExecuteAsync(user, Context, AutomaticMetaData(OtherNhsNumber), [note], [], CancellationToken.None);
        Assert.Equal(AutomaticImportDocumentStatus.Success, filed.Status);
        // The note's text is the content of the attachment file.
        Assert.Equal("Seen in clinic.", host.SystmOne.Data.Find("NHSNumber", OtherNhsNumber)!.Record.Single().Descendants("Note").Single().Value);

        // As with the manual import, the record open on the desktop returns UserActionRequired.
        var open = await importer.ExecuteAsync(user, Context, AutomaticMetaData(OpenNhsNumber), [note], [], CancellationToken.None);
        Assert.Equal(AutomaticImportDocumentStatus.UserActionRequired, open.Status);
        Assert.Contains("'Discharge summary'", open.UserFacingMessage);

        var unknown = await importer.ExecuteAsync(user, Context, AutomaticMetaData("9999999999"), [note], [], CancellationToken.None);
        // An NHS number that is not in the data is reported as PatientNotFound.
        Assert.Equal(AutomatedImportFailureReason.PatientNotFound, unknown.AutomatedImportFailureReason);
    }

    [Fact]
    public async Task Connection_check_sees_the_desktop_socket_up_and_down()
    {
        await using var host = await TppHost.StartAsync();
        var checker = host.Get<IVerifyLocalSystemConnection>();

        Assert.True((await checker.VerifyConnectionAsync(CancellationToken.None)).IsSuccess);

        // Disposing the desktop server closes its port, so the next check reports that the port is
        // missing.
        await host.SystmOne.DisposeAsync();
        var down = await checker.VerifyConnectionAsync(CancellationToken.None);
        Assert.StartsWith("Port used to communicate with Toolbar was not found", down.Error);
    }

    /// <summary>
    /// Targets a local patient id under the "NhsNumber" scheme. The topic is the text that
    /// user-action messages quote, and the body is None.
    /// </summary>
    private static ImportDocumentMetaData ManualMetaData(string nhsNumber) =>
        new(DateTimeOffset.UtcNow, new MessageId("m-1"), new LocalPatientInstanceId(nhsNumber, "NhsNumber"),
            new Sender("Leeds General Infirmary", "acme"), new MessageTopic("Discharge summary"), Maybe<string>.None);

    /// <summary>
    /// Targets an external NHS-number identifier, so the automatic import must find the patient
    /// first.
    /// </summary>
    private static AutomaticImportDocumentMetaData AutomaticMetaData(string nhsNumber) =>
        new(DateTimeOffset.UtcNow, new MessageId("m-2"), new ExternalPatientIdentifier(nhsNumber, ExternalPatientIdentifierType.NhsNumber),
            new Sender("Leeds General Infirmary", "acme"), new MessageTopic("Discharge summary"), "Summary");

    private static ImportAttachment Attachment(string name, string mimeType, string content = "%PDF-1.4", bool create = true)
    {
        // The GUID prefix gives every call its own file name in the shared temp folder, even when
        // the names match.
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}-{name}");
        if (create)
        {
            File.WriteAllText(path, content);
        }

        // The real file system is used, so the import reads what WriteAllText wrote.
        return new ImportAttachment(new FileSystem().FileInfo.New(path), mimeType);
    }
}
