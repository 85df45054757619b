/*
 * Holds one approved third-party application's details; LastUsedTimestamp is a Maybe, so "never
 * used" is expressed without a null date.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public class ApprovedThirdPartyApplication
{
    public string Id { get; set; }
    public string? ApplicationName { get; set; } = default!;
    public string?  SupplierName { get; set; } = default!;
    public DateTime PermissionGrantedTimestamp { get; set; } = default!;
    public Maybe<DateTime> LastUsedTimestamp { get; set; } = default!;
}
