/*
 * Parses XML text from the partner interface into user, organisation and patient results, and
 * counts matched patients. Each entry point first calls ReadXml, which loads the text into a new
 * XmlDocument and returns a navigator together with a namespace manager for the "altatec" prefix.
 * That pair is then handed to a private reader that runs XPath queries against it. Missing
 * required values give a failed Result rather than an exception. Exception handling differs by
 * entry point: patient reading turns XmlException into a failure, organisation reading catches any
 * exception raised after parsing, and user reading and the patient count let parse errors escape.
 * Calls share no state apart from the logger.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.XPath;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;

/// <summary>
/// Turns partner-interface XML into domain results; every query uses the "altatec" prefix that ReadXml
/// binds, so a raw XPathNavigator from elsewhere will not resolve these paths.
/// </summary>
public class AltatecXmlReader
{
    /// <summary>
    /// Used only by the organisation and patient paths; the static readers cannot reach it.
    /// </summary>
    private readonly ILogger<AltatecXmlReader> _logger;
    public AltatecXmlReader(ILogger<AltatecXmlReader> logger)
    {
        // Guard throws ArgumentNullException when no logger is supplied, so later logging calls
        // can assume it is set.
        _logger = Guard.Against.Null(logger, nameof(logger));
    }

    internal Result<DesktopUser> ReadUserXml(string xmlContent)
    {
        // Parsing happens outside any try block, so malformed text raises XmlException to the
        // caller instead of returning a failed Result.
        var (xpath, namespaceManager) = ReadXml(xmlContent);
        return ReadUserXml(xpath, namespaceManager);
    }

    internal Result<AltatecOrganisation> ReadOrganisationXml(string xmlContent)
    {
        // As with users, an XmlException from parsing escapes here, because the private reader's
        // catch only covers the queries that run after the document is loaded.
        var (xpath, namespaceManager) = ReadXml(xmlContent);
        return ReadOrganisationXml(xpath, namespaceManager);
    }

    /// <summary>
    /// Only XmlException becomes a failure; any other exception propagates. The default path picks
    /// the first altatec:Patient anywhere in the document.
    /// </summary>
    internal Result<DesktopPatient> ReadPatientXml(string xmlContent,
        string rootElementPath = "//altatec:Patient")
    {
        try
        {
            var (xpath, namespaceManager) = ReadXml(xmlContent);
            // SelectSingleNode returns null when nothing matches the path; the null is passed on,
            // and the private reader turns it into a "malformed XML" failure.
            var patientRoot = xpath.SelectSingleNode(rootElementPath, namespaceManager);
            return ReadPatientXml(patientRoot, namespaceManager);
        }
        catch (XmlException ex)
        {
            _logger.LogError(ex, "Failed to read the XML content returned from ALTATEC within GetPatientDemographics");
            return Result.Failure<DesktopPatient>("Failed to read the XML content returned from ALTATEC within GetPatientDemographics");
        }
    }

    internal int CountNumberOfPatientsFoundInMatchPatientXml(string xmlContent)
    {
        // Malformed text throws XmlException here as well; a well-formed document with no matching
        // patients returns 0.
        var (xpath, namespaceManager) = ReadXml(xmlContent);
        // Only patients under PatientMatches/PatientList count, so an altatec:Patient found elsewhere
        // in the document is ignored.
        var result = xpath.Select("//altatec:PatientMatches/altatec:PatientList/altatec:Patient", namespaceManager);
        // The count comes from evaluating the whole node set, so each matched patient is counted
        // once, and duplicates under the same list are included.
        return result.Count;
    }

    internal (XPathNavigator, XmlNamespaceManager) ReadXml(string value)
    {
        // Each call builds a new document, so results from one call never see nodes from another.
        // LoadXml throws XmlException for text that is not well formed.
        var doc = new XmlDocument();
        doc.LoadXml(value);
        var xpath = doc.CreateNavigator();
        // The manager is built on the document's own name table, so prefix lookups line up with
        // the parsed element names.
        var namespaceManager = new XmlNamespaceManager(doc.NameTable);
        // Every query in this class uses the "altatec" prefix, so this URI must match the namespace
        // of the returned elements or every lookup yields null.
        namespaceManager.AddNamespace("altatec", "http://www.e-mis.com/emisopen/MedicalRecord");
        return (xpath, namespaceManager);
    }

    private static Result<DesktopUser> ReadUserXml(XPathNavigator xpath, XmlNamespaceManager namespaceManager)
    {
        // DBID is the only field checked before the others are read; without it no user is built,
        // whatever else the payload holds.
        var dbId = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:DBID", namespaceManager)?.Value;
        if (dbId == null)
        {
            return Result.Failure<DesktopUser>("Unable to locate a user database identifier in the XML payload from ALTATEC");
        }

        var refId = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:RefID", namespaceManager)?.Value;
        var title = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:Title", namespaceManager)?.Value;
        var firstNames = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:FirstNames", namespaceManager)?.Value;
        var lastName = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:LastName", namespaceManager)?.Value;
        var email = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:Email", namespaceManager)?.Value;
        var guid = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:GUID", namespaceManager)?.Value;
        var categoryDbId = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:Category/altatec:DBID", namespaceManager)?.Value;
        var categoryRefId = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:Category/altatec:RefID", namespaceManager)?.Value;
        var categoryDescription = xpath.SelectSingleNode("//altatec:UserDetails/altatec:Person/altatec:Category/altatec:Description", namespaceManager)?.Value;

        // Guid.TryParse returns false for a null or malformed value. A user whose GUID element is
        // missing or holds text such as "abc" therefore fails even though a DBID was found.
        if (!Guid.TryParse(guid, out var parsedGuid))
        {
            return Result.Failure<DesktopUser>("Could not find a well-formed GUID for this user.");
        }

        // The category stays None unless the helper reports at least one of its three values, so
        // an empty Category element does not produce an empty category object.
        var categoryMaybe = Maybe<AltatecPersonCategory>.None;
        if (StringUtilities.AnyNotNullOrWhiteSpace(categoryDbId, categoryRefId, categoryDescription))
        {
            categoryMaybe = new AltatecPersonCategory
            {
                DatabaseId = categoryDbId,
                RefId = categoryRefId,
                Description = categoryDescription
            };
        }

        // DBID becomes the user name. The optional text fields are wrapped as Maybe values rather
        // than used as raw strings.
        var user = new DesktopUser
        {
            UserId = new UserName(dbId),
            UserGuid = parsedGuid,
            AltatecRefId = refId,
            Title = title.ToMaybe(x => new Title(x)),
            FirstName = firstNames.ToMaybe(x => new FirstName(x)),
            LastName = lastName.ToMaybe(x => new LastName(x)),
            Email = email.ToMaybe(x => new EmailAddress(x)),
            Category = categoryMaybe
        };

        return Result.Success(user);
    }

    private Result<AltatecOrganisation> ReadOrganisationXml(XPathNavigator xpath, XmlNamespaceManager namespaceManager)
    {
        try
        {
            // Only organisations under OrganisationInformationV2/OrganisationList are considered.
            var nodes = xpath.Select("//altatec:OrganisationInformationV2/altatec:OrganisationList/altatec:Organisation",
                namespaceManager);
            // MoveNext doubles as the existence check. When it succeeds, Current is the first
            // matching organisation, and any later ones are ignored.
            var foundNode = nodes.MoveNext();
            if (!foundNode)
            {
                return Result.Failure<AltatecOrganisation>("Could not find an organisation for this user.");
            }

            var rootOrganisationNode = nodes.Current;

            // These paths are relative to the chosen organisation node, so values from other
            // organisations in the list are not mixed in.
            var databaseId =
                rootOrganisationNode.SelectSingleNode("./altatec:DBID", namespaceManager)?.Value;
            var refId =
                rootOrganisationNode.SelectSingleNode("./altatec:RefID", namespaceManager)?.Value;
            var guid =
                rootOrganisationNode.SelectSingleNode("./altatec:GUID", namespaceManager)?.Value;
            var locationName =
                rootOrganisationNode.SelectSingleNode("./altatec:LocationName", namespaceManager)?.Value;
            var nationalCode = rootOrganisationNode
                .SelectSingleNode("./altatec:NationalCode", namespaceManager).Value;

            _logger.LogDebug("Found organisation with national code `{OrganisationNationalCode}` and location name `{OrganisationLocationName}`", nationalCode, locationName);

            var locationTypeDbId =
                rootOrganisationNode.SelectSingleNode("./altatec:LocationTypeID/altatec:DBID", namespaceManager)?.Value;
            var locationTypeRefId =
                rootOrganisationNode.SelectSingleNode("./altatec:LocationTypeID/altatec:RefID", namespaceManager)?.Value;
            var locationTypeGuid =
                rootOrganisationNode.SelectSingleNode("./altatec:LocationTypeID/altatec:GUID", namespaceManager)?.Value;
            var locationType = new AltatecOrganisationLocationTypeId
            {
                DatabaseId = locationTypeDbId,
                RefId = locationTypeRefId,
                Guid = locationTypeGuid
            };

            var locationTypes = new List<AltatecLocationType>();
            // Location types are read from the document-wide list, not from under the chosen
            // organisation node, so every entry in that list is attached to the organisation.
            var locationTypeNodes =
                xpath.Select("//altatec:OrganisationInformationV2/altatec:LocationTypeList/altatec:LocationType",
                    namespaceManager);
            // XPathNodeIterator is a non-generic IEnumerable, so Cast is what gives typed
            // navigators for the relative queries below.
            foreach (var node in locationTypeNodes.Cast<XPathNavigator>())
            {
                var currentLocationTypeDatabaseId = node.SelectSingleNode("./altatec:DBID", namespaceManager)?.Value;
                var currentLocationTypeRefId = node.SelectSingleNode("./altatec:RefID", namespaceManager)?.Value;
                var currentLocationTypeGuid = node.SelectSingleNode("./altatec:GUID", namespaceManager)?.Value;
                var currentLocationTypeDescription =
                    node.SelectSingleNode("./altatec:Description", namespaceManager)?.Value;
                var entry = new AltatecLocationType
                {
                    DatabaseId = currentLocationTypeDatabaseId,
                    RefId = currentLocationTypeRefId,
                    Guid = currentLocationTypeGuid,
                    Description = currentLocationTypeDescription
                };
                // Entries are kept in document order, and missing child elements stay as nulls
                // rather than being skipped.
                locationTypes.Add(entry);
            }

            _logger.LogDebug("Read a count of `{Count}` location types from the organisation location type list", locationTypes.Count);

            var locations = new List<AltatecLocation>();
            // Like location types, locations come from the document-wide list and are kept in
            // document order.
            var locationNodes = xpath.Select("//altatec:OrganisationInformationV2/altatec:LocationList/altatec:Location",
                namespaceManager);
            foreach (var node in locationNodes.Cast<XPathNavigator>())
            {
                var currentLocationDatabaseId = node.SelectSingleNode("./altatec:DBID", namespaceManager)?.Value;
                var currentLocationRefId = node.SelectSingleNode("./altatec:RefID", namespaceManager)?.Value;
                var currentLocationGuid = node.SelectSingleNode("./altatec:GUID", namespaceManager)?.Value;
                var currentLocationLocationName = node.SelectSingleNode("./altatec:LocationName", namespaceManager)?.Value;
                var entry = new AltatecLocation
                {
                    DatabaseId = currentLocationDatabaseId,
                    RefId = currentLocationRefId,
                    Guid = currentLocationGuid,
                    LocationName = currentLocationLocationName
                };
                locations.Add(entry);
            }

            _logger.LogDebug("Read a count of `{Count}` locations from the organisation location list", locations.Count);

            var organisation = new AltatecOrganisation
            {
                DatabaseId = databaseId,
                RefId = refId,
                Guid = guid,
                LocationName = locationName,
                NationalCode = nationalCode,
                LocationTypeId = locationType,
                Locations = locations,
                LocationTypes = locationTypes
            };

            return Result.Success(organisation);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while parsing the OrganisationV2 XML response");
            return Result.Failure<AltatecOrganisation>("Could not parse the ALTATEC organisation response.");
        }
    }

    private static Result<DesktopPatient> ReadPatientXml(XPathNavigator? patientRoot, XmlNamespaceManager namespaceManager)
    {
        // A null patientRoot short-circuits to a null DBID, so a missing patient element and a
        // blank DBID both end in the same failure.
        var databaseId = patientRoot?.SelectSingleNode("./altatec:DBID", namespaceManager)?.Value;
        if (string.IsNullOrWhiteSpace(databaseId))
        {
            return Result.Failure<DesktopPatient>("Received malformed XML from ALTATEC web");
        }

        // patientRoot is known to be non-null here, because a non-blank DBID could only come from
        // an existing node.
        var title = patientRoot.SelectSingleNode("./altatec:Title", namespaceManager)?.Value;
        var firstNames = patientRoot.SelectSingleNode("./altatec:FirstNames", namespaceManager)?.Value;
        var familyName = patientRoot.SelectSingleNode("./altatec:FamilyName", namespaceManager)?.Value;
        var nhsNumber = patientRoot.SelectSingleNode("./altatec:NhsNumber", namespaceManager)?.Value;
        var dateOfBirth = patientRoot.SelectSingleNode("./altatec:DateOfBirth", namespaceManager)?.Value;
        var dateOfDeath = patientRoot.SelectSingleNode("./altatec:DateOfDeath", namespaceManager)?.Value;
        var sex = patientRoot.SelectSingleNode("./altatec:Sex", namespaceManager)?.Value;
        // Address lines are gathered in a fixed order: house name or flat, street, village, town,
        // county. Blank parts are left out.
        var addressLinesArray = new List<string>();
        AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:Address/altatec:HouseNameFlat", namespaceManager)?.Value);
        AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:Address/altatec:Street", namespaceManager)?.Value);
        AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:Address/altatec:Village", namespaceManager)?.Value);
        AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:Address/altatec:Town", namespaceManager)?.Value);
        AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:Address/altatec:County", namespaceManager)?.Value);
        var postcode = patientRoot.SelectSingleNode("./altatec:Address/altatec:PostCode", namespaceManager)?.Value;
        // HomeAddress is used only when Address gave no usable lines. For example, an Address
        // holding just a PostCode yields zero lines, so the HomeAddress lines are used, while the
        // postcode is still taken from Address.
        if (addressLinesArray.Count == 0)
        {
            AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:HomeAddress/altatec:HouseNameFlat", namespaceManager)?.Value);
            AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:HomeAddress/altatec:Street", namespaceManager)?.Value);
            AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:HomeAddress/altatec:Village", namespaceManager)?.Value);
            AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:HomeAddress/altatec:Town", namespaceManager)?.Value);
            AddAddressLine(addressLinesArray, patientRoot.SelectSingleNode("./altatec:HomeAddress/altatec:County", namespaceManager)?.Value);
        }

        var homeTelephone = patientRoot.SelectSingleNode("./altatec:HomeTelephone", namespaceManager)?.Value;
        var workTelephone = patientRoot.SelectSingleNode("./altatec:WorkTelephone", namespaceManager)?.Value;
        var mobileTelephone = patientRoot.SelectSingleNode("./altatec:Mobile", namespaceManager)?.Value;
        var emailAddress = patientRoot.SelectSingleNode("./altatec:Email", namespaceManager)?.Value;

        // All values except the DBID are passed through as raw strings. Any of them may be null,
        // and an empty address gives an empty array.
        var result = new DesktopPatient(databaseId)
        {
            NhsNumber = nhsNumber,
            Title = title,
            FirstName = firstNames,
            FamilyName = familyName,
            DateOfBirth = dateOfBirth,
            DateOfDeath = dateOfDeath,
            Sex = sex,
            AddressLines = addressLinesArray.ToArray(),
            Postcode = postcode,
            HomeTelephone = homeTelephone,
            WorkTelephone = workTelephone,
            MobileTelephone = mobileTelephone,
            EmailAddress = emailAddress
        };

        // The patient converts implicitly to a successful Result.
        return result;
    }

    /// <summary>
    /// Null, empty and whitespace-only values are dropped. Other values are added exactly as read,
    /// without trimming.
    /// </summary>
    internal static void AddAddressLine(List<string> list, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        list.Add(value);
    }
}
