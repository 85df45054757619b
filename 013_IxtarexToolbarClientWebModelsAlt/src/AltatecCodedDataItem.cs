/*
 * Immutable coded item with an optional value, units and text; coding defaults to SNOMED.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public record AltatecCodedDataItem(
	string Code,
	decimal? Value = null,
	string Units = null,
	string AdditionalText = null,
	AltatecCodingSystem CodingSystem = AltatecCodingSystem.SNOMED);
