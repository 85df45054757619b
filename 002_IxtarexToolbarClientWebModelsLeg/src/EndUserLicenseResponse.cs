/*
 * Holds a license's id, location and status, each settable only during initialization.
 */
using System;

namespace Ixtarex.Toolbar.Client.Web.Models.Legal;

public class EndUserLicenseResponse
{
    public Guid Id { get; init; }

    /// <summary>
    /// The null! default only silences nullable warnings, so initializers must set Location.
    /// </summary>
    public Uri Location { get; init; } = null!;

    public EndUserLicenseStatus Status { get; init; }
}
