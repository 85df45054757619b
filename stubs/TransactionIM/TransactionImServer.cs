// Stand-in for the ALTATEC desktop system's TransactionIM named-pipe server, built on 003's own
// message types and ciphers: it answers the key request, decrypts and accepts a subscription, and
// notifies the subscriber when the desktop's open patient or session lock changes.
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;
using Altatec.TransactionIM.Client.Common.Cryptography;
using Altatec.TransactionIM.Client.Common.Requests;
using Altatec.TransactionIM.Client.Common.Responses;
using ALTATEC.TransactionIM.Client.Common;
using EM_PACC;

namespace TransactionIM;

public sealed class TransactionImServer : IAsyncDisposable
{
    /// <summary>
    /// The client takes each read as one whole message, and pipes here carry bytes, not messages,
    /// so messages are written one at a time with a pause after each.
    /// </summary>
    private static readonly TimeSpan MessageGap = TimeSpan.FromMilliseconds(100);

    private readonly string _pipeName;
    private readonly AltatecDesktop _desktop;
    private readonly CancellationTokenSource _stop = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly Task _serving;
    private NamedPipeServerStream? _connected;
    private byte[]? _subscriberKey;
    private Guid _subscriberId;

    /// <summary>Serves the pipe of the given name (a \\.\pipe\ path or its last part) until disposed.</summary>
    public TransactionImServer(string pipeName, AltatecDesktop desktop)
    {
        _pipeName = pipeName[(pipeName.LastIndexOf('\\') + 1)..];
        _desktop = desktop;
        _desktop.OpenPatientChanged += OnOpenPatientChanged;
        _desktop.SessionStatusChanged += OnSessionStatusChanged;
        _serving = Task.Run(ServeAsync);
    }

    public async ValueTask DisposeAsync()
    {
        _desktop.OpenPatientChanged -= OnOpenPatientChanged;
        _desktop.SessionStatusChanged -= OnSessionStatusChanged;
        await _stop.CancelAsync();
        await _serving;
    }

    private async Task ServeAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            await using var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try
            {
                await pipe.WaitForConnectionAsync(_stop.Token);
                _connected = pipe;
                await AnswerRequestsAsync(pipe);
            }
            catch (Exception e) when (e is OperationCanceledException or IOException) { }
            finally
            {
                (_connected, _subscriberKey) = (null, null);
            }
        }
    }

    /// <summary>A request may arrive in several reads; it is answered once it parses whole.</summary>
    private async Task AnswerRequestsAsync(NamedPipeServerStream pipe)
    {
        var buffer = new byte[4096];
        var text = new StringBuilder();
        int read;
        while ((read = await pipe.ReadAsync(buffer, _stop.Token)) > 0)
        {
            text.Append(Encoding.UTF8.GetString(buffer, 0, read));
            if (XmlHelper.Deserialize<TransactionIMBaseRequest>(text.ToString()) is not { } request) continue;
            text.Clear();
            await SendAsync(pipe, XmlHelper.ToXml(Answer(request)));
        }
    }

    private TransactionIMBaseResponse Answer(TransactionIMBaseRequest request) => request switch
    {
        TransactionIMKeyRequest => TransactionIMKeyResponse.GetSuccessResponse(AsymmetricCipher.PublicKey, request.InteractionId),
        TransactionIMSubscriptionRequest subscription => Subscribe(subscription),
        _ => TransactionIMErrorResponse.GetErrorResponse(TransactionIMEvent.InvalidRequestType, request.InteractionId)
    };

    private TransactionIMBaseResponse Subscribe(TransactionIMSubscriptionRequest request)
    {
        TransactionIMBaseResponse Error(TransactionIMEvent code) => TransactionIMErrorResponse.GetErrorResponse(code, request.InteractionId);
        byte[] key;
        SubscriptionRequest? subscription;
        try
        {
            key = AsymmetricCipher.DecryptUsingRsa(request.EncryptedSymmetricKey);
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            return Error(TransactionIMEvent.InvalidEncryptedSymmetricKey);
        }
        try
        {
            subscription = XmlHelper.Deserialize<SubscriptionRequest>(SymmetricCipher.DecryptUsingTripleDes(request.EncryptedData, key));
        }
        catch (Exception e) when (e is CryptographicException or ArgumentException)
        {
            subscription = null;
        }
        if (subscription is null) return Error(TransactionIMEvent.InvalidEncryptedRequest);
        if (string.IsNullOrWhiteSpace(subscription.ApplicationIdentifier)) return Error(TransactionIMEvent.UnspecifiedApplicationIdentifier);
        if (subscription.UserLogOnDetails?.UserLogOnName != _desktop.UserId) return Error(TransactionIMEvent.InvalidUserDetails);

        (_subscriberKey, _subscriberId) = (key, Guid.NewGuid());
        var details = new SubscriptionDetails
        {
            UserDetails = new UserDetails { DisplayName = _desktop.UserDisplayName, UserLogOnDetails = subscription.UserLogOnDetails },
            SystemState = new SystemState { ActiveModule = "Care Record", PatientIdentifiers = OpenPatientIdentifiers(), IsSessionLocked = _desktop.SessionLocked }
        };
        return TransactionIMResponse.GetSuccessResponse(_subscriberId, SymmetricCipher.EncryptUsingTripleDes(details, key), MessageType.Subscribe, request.InteractionId);
    }

    private List<PatientIdentifier> OpenPatientIdentifiers() => _desktop.OpenPatient is { } patient
        ? [new PatientIdentifier { PatientIdentifierToken = (string)patient.Element(AltatecDesktop.Ns + "NhsNumber")!, PatientIdentificationType = PatientIdentificationType.NhsNumber }]
        : [];

    private void OnOpenPatientChanged() =>
        _ = NotifyAsync(new PatientChangedArgs { BroadcastType = BroadcastType.PatientChanged, PatientIdentifiers = OpenPatientIdentifiers() });

    private void OnSessionStatusChanged() =>
        _ = NotifyAsync(new SessionStatusChangedArgs { BroadcastType = BroadcastType.SessionStatusChanged, IsSessionLocked = _desktop.SessionLocked });

    private async Task NotifyAsync(BroadcastArgs args)
    {
        if (_connected is not { } pipe || _subscriberKey is not { } key) return;
        (args.Time, args.SubscriberIdentifier) = (DateTime.UtcNow, _subscriberId);
        var notification = new Notification
        {
            BroadcastType = args.BroadcastType,
            EncryptedNotification = SymmetricCipher.EncryptUsingTripleDes(args, key)
        };
        await SendAsync(pipe, XmlHelper.ToXml(notification));
    }

    private async Task SendAsync(NamedPipeServerStream pipe, string message)
    {
        await _writeLock.WaitAsync();
        try
        {
            await pipe.WriteAsync(Encoding.UTF8.GetBytes(message));
            await pipe.FlushAsync();
            await Task.Delay(MessageGap);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException) { }
        finally
        {
            _writeLock.Release();
        }
    }
}
