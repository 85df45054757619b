/*
 * Coded data entry in which every part, including the decimal value, may be null.
 */
namespace Ixtarex.Toolbar.Client;

public record CodedDataItemDetail(string? Code, decimal? Value, string? Units, string? AdditionalText);
