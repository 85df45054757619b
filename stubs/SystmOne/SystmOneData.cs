// Stand-in for the TPP desktop system (SystmOne): what the desktop holds (the site, the logged-on user, the
// open patient, the patients it knows and the devices the user refused), loaded from an XML data file.
using System.Xml.Linq;

namespace SystmOne;

public sealed class SystmOneData
{
    public const string DefaultFileName = "systmone-data.xml";

    public XElement Site { get; set; } = new("Site");

    /// <summary>The logged-on user; null when nobody is logged on.</summary>
    public XElement? User { get; set; }

    /// <summary>NHS or pseudo number of the patient whose record is open; null when none is.</summary>
    public string? OpenPatient { get; set; }

    public List<string> RefusedDevices { get; } = [];

    public List<SystmOnePatient> Patients { get; } = [];

    public static SystmOneData Load(string? path = null)
    {
        var root = XDocument.Load(path ?? Path.Combine(AppContext.BaseDirectory, DefaultFileName)).Root!;
        var data = new SystmOneData
        {
            Site = root.Element("Site") ?? new XElement("Site"),
            User = root.Element("User"),
            OpenPatient = (string?)root.Element("OpenPatient") is { Length: > 0 } open ? open : null,
        };
        data.RefusedDevices.AddRange(root.Elements("RefusedDevices").Elements("Device").Select(x => x.Value));
        data.Patients.AddRange(root.Elements("Patients").Elements("Patient").Select(x =>
            new SystmOnePatient(x.Element("Identity") ?? new XElement("Identity"), x.Element("Demographics") ?? new XElement("Demographics"))));
        return data;
    }

    /// <summary>Finds a patient by an identity element name (NHSNumber or PseudoNumber) and its value.</summary>
    public SystmOnePatient? Find(string identityName, string value) =>
        Patients.FirstOrDefault(p => string.Equals((string?)p.Identity.Element(identityName), value, StringComparison.Ordinal));

    public SystmOnePatient? FindOpenPatient() =>
        OpenPatient is null ? null : Find("NHSNumber", OpenPatient) ?? Find("PseudoNumber", OpenPatient);
}

/// <summary>A patient: identity, demographics, and what has been filed into the record since the start.</summary>
public sealed record SystmOnePatient(XElement Identity, XElement Demographics)
{
    public List<XElement> Record { get; } = [];
}
