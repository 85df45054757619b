// Stand-in for the ALTATEC desktop behind EM_PACC and the TransactionIM pipe: who is logged on, the
// organisation, the patients, the open record, the session lock and what was filed. Loaded from the
// file named by the environment variable ALTATEC_DESKTOP_FILE, else desktop.xml beside this assembly;
// tests may set Shared to a copy of their own. The open record and the session lock are read from and
// written to that file, so the TransactionIM stand-in's process and the program's EM_PACC share them.
using System.Xml.Linq;

namespace EM_PACC;

public sealed class AltatecDesktop
{
    public static readonly XNamespace Ns = "http://www.e-mis.com/emisopen/MedicalRecord";

    public static AltatecDesktop Shared { get; set; } = Load();

    private readonly string _path;
    private readonly XElement _data;
    private readonly Dictionary<string, string> _sessions = new();
    private readonly List<FiledRecord> _filed = new();

    private AltatecDesktop(string path)
    {
        _path = path;
        _data = XDocument.Load(path).Root!;
    }

    public static AltatecDesktop Load(string? path = null) =>
        new(path ?? Environment.GetEnvironmentVariable("ALTATEC_DESKTOP_FILE")
            ?? Path.Combine(Path.GetDirectoryName(typeof(AltatecDesktop).Assembly.Location)!, "desktop.xml"));

    public event Action? OpenPatientChanged;
    public event Action? SessionStatusChanged;

    public string DatabaseName => (string)_data.Element(Ns + "Database")!.Attribute("Name")!;

    /// <summary>The access password of a partner supplier the desktop knows, or null.</summary>
    public string? ApiKey(string supplierId) => (string?)_data.Elements(Ns + "Supplier")
        .FirstOrDefault(s => (string?)s.Attribute("ID") == supplierId)?.Attribute("ApiKey");
    public XElement UserDetails => _data.Element(Ns + "UserDetails")!;
    public string UserId => (string)UserDetails.Element(Ns + "Person")!.Element(Ns + "DBID")!;
    public string UserDisplayName => string.Join(" ", UserDetails.Element(Ns + "Person")!.Elements()
        .Where(e => e.Name == Ns + "Title" || e.Name == Ns + "FirstNames" || e.Name == Ns + "LastName").Select(e => e.Value));
    public XElement Organisation => _data.Element(Ns + "OrganisationInformationV2")!;
    public IEnumerable<XElement> Patients => _data.Element(Ns + "PatientList")!.Elements(Ns + "Patient");
    public IReadOnlyList<FiledRecord> Filed { get { lock (_filed) return _filed.ToList(); } }

    public XElement? Patient(string databaseId) =>
        Patients.FirstOrDefault(p => (string?)p.Element(Ns + "DBID") == databaseId);

    public XElement? OpenPatient => OpenPatientId is { } id ? Patient(id) : null;

    /// <summary>The DBID of the record open on the desktop, or null; a change is broadcast.</summary>
    public string? OpenPatientId
    {
        get => Read("OpenPatient");
        set
        {
            if (OpenPatientId == value) return;
            Write("OpenPatient", value);
            OpenPatientChanged?.Invoke();
        }
    }

    /// <summary>Whether the user has locked the desktop session; a change is broadcast.</summary>
    public bool SessionLocked
    {
        get => Read("SessionLocked") == "true";
        set
        {
            if (SessionLocked == value) return;
            Write("SessionLocked", value ? "true" : null);
            SessionStatusChanged?.Invoke();
        }
    }

    private string? Read(string name) => (string?)XDocument.Load(_path).Root!.Element(Ns + name);

    /// <summary>Sets (null: removes) an element of the data file, replacing the file whole so readers never see half of it.</summary>
    private void Write(string name, string? value)
    {
        lock (_data)
        {
            var document = XDocument.Load(_path);
            document.Root!.SetElementValue(Ns + name, value);
            document.Save(_path + ".tmp");
            System.IO.File.Move(_path + ".tmp", _path, overwrite: true);
        }
    }

    public string StartSession(string supplierId)
    {
        var id = Guid.NewGuid().ToString("N");
        lock (_sessions) _sessions.Add(id, supplierId);
        return id;
    }

    public bool IsSession(string sessionId)
    {
        lock (_sessions) return _sessions.ContainsKey(sessionId);
    }

    /// <summary>The supplier that started the session, or null.</summary>
    public string? SessionSupplier(string sessionId)
    {
        lock (_sessions) return _sessions.GetValueOrDefault(sessionId);
    }

    public void File(FiledRecord record)
    {
        lock (_filed) _filed.Add(record);
    }
}

public sealed record FiledRecord(string PatientId, XElement Xml, string AttachmentPath);
