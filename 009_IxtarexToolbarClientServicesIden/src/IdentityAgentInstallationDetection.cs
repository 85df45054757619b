/*
 * Checks whether the native ticket library behind IdentityAgentService can be loaded and its entry
 * points bound, before any of them is called. It reports the outcome as a result instead of
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

public class IdentityAgentInstallationDetection(ILogger<IdentityAgentInstallationDetection> logger)
{
    private readonly ILogger<IdentityAgentInstallationDetection> _logger = Guard.Against.Null(
        logger
    );

    public virtual UnitResult<Exception> VerifyIdentityAgentAvailable()
    {
        _logger.LogDebug("Begin verification of NHS Identity Agent availability");
        try
        {
            // PrelinkAll binds every DllImport on the type without calling it, so a missing DLL or
            // entry point throws here rather than on first use.
            Marshal.PrelinkAll(typeof(IdentityAgentService));
            _logger.LogDebug(
                "Successfully verified NHS Identity Agent integration using Marshall.PrelinkAll"
            );

            return UnitResult.Success<Exception>();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed verification of NHS Identity Agent integration using Marshall.PrelinkAll, this message may be ignored if NHS Identity Agent is not expected to be found on the local machine"
            );

            return UnitResult.Failure(ex);
        }
    }
}
