/*
 * Mutable classes describe a V3 encounter request. The request holds the topic, time, patient id,
 * metadata, file names, plain-string comments and coded items. It nests a User, who may have a
 * Category, and an Organisation, which may have a location type reference, a list of location
 * types and a list of locations. Each nested reference object carries optional DbId, RefId and
 * Guid strings, and all of its members are nullable.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec.v3 
{
    // Unable to find documentation for that api, partially generated from these examples
    // https://github.com/ephr-developer/documents-reports-api/blob/main/Create-Encounter-Examples.md
    public class AltatecEncounterRequestV3 
    {
        /// <summary>
        /// The required members, Topic through Metadata, must be set in the object initializer, or
        /// the compiler rejects the construction.
        /// </summary>
        public required string Topic { get; set; } //reason of the visit/encounter
        public required DateTimeOffset EncounterDateTime { get; set; }
        public required User User { get; set; }
        public required Organisation Organisation { get; set; }
        public required string LocalPatientId { get; set; }
        public required DocumentMetadata Metadata { get; set; }
        /// <summary>
        /// The collection members default to empty arrays, so an unset list is empty rather than
        /// null unless a caller assigns null.
        /// </summary>
        public string[] FileNames { get; set; } = [];
        /// <summary>
        /// Unlike V2, comments are plain strings here, not AltatecConsultationComment objects.
        /// </summary>
        public string[] AltatecConsultationComments { get; set; } = [];
        public AltatecCodedDataItem[] CodedDataItems { get; set; } = [];
    }

    //altatec naming uses capital letters for their properties
#pragma warning disable IDE1006 // Naming Styles
    // keeping the same structure and naming as ALTATEC documentation for ease of use
    public class User 
    {
        public string? DbId { get; set; }
        public string? RefId { get; set; }
        public string? Guid { get; set; }
        public string? Title { get; set; }
        public string? FirstNames { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// Category is nullable and nested, so a user can be built without one.
        /// </summary>
        public Category? Category { get; set; }
    }

    public class Category
    {
        public string? DbId { get; set; }
        public string? RefId { get; set; }
        public string? Description { get; set; }
    }

    public class Organisation 
    { 
        public string? DbId { get; set; }
        public string? RefId { get; set; }
        public string? Guid { get; set; }
        public string? LocationName { get; set; } 
        public string? NationalCode { get; set; }
        /// <summary>
        /// LocationTypeId is an object with its own identifier strings, not a plain id value.
        /// </summary>
        public OrganisationLocationTypeId? LocationTypeId { get; set; }
        /// <summary>
        /// Both lists are nullable and have no default, so unlike the request's arrays they stay
        /// null unless assigned.
        /// </summary>
        public LocationType[]? LocationTypeList { get; set; }
        public Location[]? LocationList { get; set; }
    }

    public class OrganisationLocationTypeId {
        public string? DbId { get; set; }
        public string? RefId { get; set; }
        public string? Guid { get; set; }
    }

    public class LocationType
    {
        public string? DbId { get; set; }
        public string? RefId { get; set; }
        public string? Guid { get; set; }
        public string? Description { get; set; }
    }

    public class Location
    {
        public string? DbId { get; set; }
        public string? RefId { get; set; }
        public string? Guid { get; set; }
        public string? LocationName { get; set; }
    }
#pragma warning restore IDE1006 // Naming Styles
}
