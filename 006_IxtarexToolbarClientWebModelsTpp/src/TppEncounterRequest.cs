/*
 * Immutable records describing an encounter request: a document path with optional sender
 * metadata, plus standalone coded data items.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Ixtarex.Toolbar.Client.Web.Models.Tpp;

public record DocumentMetadata(string SenderOrganisationName, string SenderSummaryText);

/// <summary>
/// Only Code is required; CodingSystem defaults to SNOMED.
/// </summary>
public record TppCodedDataItem(string Code, decimal? Value = null, string? Units = null,
    string? FreeText = null, TppCodingSystem CodingSystem = TppCodingSystem.SNOMED);

public record DocumentInformation(string DocumentPath, DocumentMetadata? Metadata = null);

/// <summary>
/// Seven strings are required; Metadata defaults to null and LeaveRecordOpen to false.
/// </summary>
[Obsolete("Please Migrate to TppEncounterRequestV2", false)]
public record TppEncounterRequest(
    string Topic,
    string ApiKey,
    string DeviceId,
    string DeviceVersion,
    string PatientNhsNumber,
    string PatientPseudoNumber,
    string DocumentPath,
    DocumentMetadata? Metadata = null,
    bool LeaveRecordOpen = false);
