/*
 * Reads the user's Spine Session Id from a native ticket library through P/Invoke.
 * GetSpineSessionIdAsync runs CheckForTicket synchronously. CheckForTicket opens a native
 * instance, asks for a ticket into a 64-character buffer, and always releases the instance
 * afterwards. A blank ticket, the known no-ticket code, any other error code or a thrown exception
 * all end as Maybe.None, so callers never see a failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

/// <summary>
///     This is an implementation of IGetSpineSessionId which queries interop to find an
///     appropriate Spine Session Id for the user.
/// </summary>
public class IdentityAgentService(ILogger<IdentityAgentService> logger) : IGetSpineSessionId
{
    /// <summary>
    /// This native return code is treated as "no ticket" and handled quietly, while other non-zero
    /// codes are logged as errors.
    /// </summary>
    private const int TckApiErrTicketNotAvailable = -2146435063;

    private readonly ILogger<IdentityAgentService> _logger =
        logger ?? throw new ArgumentNullException(nameof(logger));

    public Task<Maybe<SpineSessionId>> GetSpineSessionIdAsync(CancellationToken cancellationToken)
    {
        string sessionId = null;
        // Exceptions, such as a missing DLL, are logged and swallowed, which leaves sessionId
        // null.
        try
        {
            _logger.LogDebug("Querying Identity Agent for smart card session");

            sessionId = CheckForTicket();

            _logger.LogDebug(
                "Queried Identity Agent for smart card session, session found {SessionFound}",
                !string.IsNullOrWhiteSpace(sessionId)
            );
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to query Identity Agent for Spine Session Id");
        }

        // Null, empty or whitespace-only text maps to None.
        Maybe<SpineSessionId> result = string.IsNullOrWhiteSpace(sessionId)
                                           ? Maybe<SpineSessionId>.None
                                           : new SpineSessionId(sessionId);

        return Task.FromResult(result);
    }

    [DllImport(@"TicketApiDll.dll", EntryPoint = "Initialize", CallingConvention = CallingConvention.StdCall)]
    private static extern long Initialize();

    [DllImport(@"TicketApiDll.dll", EntryPoint = "Finalize", CallingConvention = CallingConvention.StdCall)]
    private static extern void Finalize(ref long instance);

    [DllImport(
        @"TicketApiDll.dll",
        EntryPoint = "getTicketBufNoAuth",
        CharSet = CharSet.Ansi,
        CallingConvention = CallingConvention.StdCall
    )]
    private static extern int GetTicketNoAuth(
        ref long instance,
        StringBuilder pszTicketBuffer,
        uint bufferSize,
        ref uint ignored
    );

    private string CheckForTicket()
    {
        // The handle from Initialize is passed by reference to each native call and must be handed
        // back to Finalize.
        long instance = Initialize();

        try
        {
            var sb = new StringBuilder(64);
            uint ignored = 64;
            // The buffer's capacity of 64 is passed as the size limit for the ticket text.
            int result = GetTicketNoAuth(ref instance, sb, (uint)sb.Capacity, ref ignored);
            switch (result)
            {
                case 0:
                    return sb.ToString();

                case TckApiErrTicketNotAvailable:
                    return null;

                default:
                    // Other codes are logged in hexadecimal, so -1 appears as 0xFFFFFFFF.
                    _logger.LogError(
                        "TicketApiDll error occurred: code [{0}]",
                        $"0x{result:X}"
                    );
                    return null;
            }
        }
        finally
        {
            // Runs on every path out of the try block, including early returns and exceptions.
            Finalize(ref instance);
        }
    }
}
