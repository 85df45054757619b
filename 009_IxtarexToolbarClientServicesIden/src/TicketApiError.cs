/*
 * Two enums that name the native ticket API's error groups and errors. Neither declares explicit
 * values, so members are numbered from zero in declaration order: Mask is 0 and Windows is 5.
 * Inserting or reordering members shifts every later value.
 */
namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

public enum TicketApiErrorGroup
{
    Mask,
    Generic,
    CardDevice,
    Authentication,
    Config,
    Windows,
}

public enum TicketApiError
{
    Internal,

    NotInitialized,

    InvalidParameter,

    BufferTooSmall,

    InvalidInstanceHandle,

    ServerBusy,

    ServerCommFailed,

    ResourceAllocationFailed,

    /// <summary>
    /// This member's ordinal is 8, which has nothing to do with the raw native code that
    /// IdentityAgentService compares against.
    /// </summary>
    TicketNotAvailable,

    InternalError,

    NotImplemented,

    VersionConflict,

    NotInstalled,

    NoServerFound,

    LoadResFailed,

    AuthMethodNotAvailable,

    AuthMethodNotPossible,

    ResourceNotAvailable,

    SmartcardNotSupported,

    ReaderNotAvailable,

    SmartcardNotValid,

    PinBlocked,

    CardTransactionFailed,

    NoCertFound,

    NoKeyFound,

    UserAbort,

    AuthenticationFailed,

    AuthenticationNotPossible,

    UserNotValid,

    AuthServerNotAvailable,

    AuthDataSyntaxError,

    AuthNotValid,

    AuthMethodNotSupported,
}
