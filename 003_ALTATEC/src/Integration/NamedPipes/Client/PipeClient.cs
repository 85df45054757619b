using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;
using Altatec.TransactionIM.Client.Common.Requests;
using Altatec.TransactionIM.Client.Common.Responses;
using ALTATEC.TransactionIM.Client.Common;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Ardalis.GuardClauses;
using CommonNotification = Altatec.TransactionIM.Client.Common.Broadcast.Notification;

namespace ALTATEC.Integration.NamedPipes.Client
{
    public class PipeClient : IDisposable
    {
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint OpenExisting = 3;
        private const uint FileFlagOverlapped = 0x40000000;

        private const int BufferSize = 4096;

        private readonly ILogger<PipeClient> _logger;

        /// <summary>
        /// The name of the named pipe to communicate through
        /// </summary>
        private readonly string _pipeName;

        /// <summary>
        /// The file stream for reading and writing messages
        /// </summary>
        private Stream? _stream;

        /// <summary>
        /// The pointer to the unmanaged pipe resource
        /// </summary>
        private SafeFileHandle? _handle;

        /// <summary>
        /// Reads messages from the pipe
        /// </summary>
        private Thread? _readThread;
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// Max duration for async calls to operate within
        /// </summary>
        private readonly TimeSpan _timeout;

        private bool _disposed;
        
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(
            string pipeName, uint dwDesiredAccess, uint dwShareMode, nint lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, nint hTemplate);

        private delegate void KeyResponseReceivedHandler(TransactionIMKeyResponse keyResponse);
        private event KeyResponseReceivedHandler? KeyResponseReceived;
        public delegate void NotificationReceivedHandler(CommonNotification notification);
        public event NotificationReceivedHandler? NotificationReceived;
        
        public delegate void IMResponseReceivedHandler(TransactionIMResponse response);
        public event IMResponseReceivedHandler? SubscribeResponseReceived;
        public event IMResponseReceivedHandler? DeleteResponseReceived;
        
        public event IMResponseReceivedHandler? SwapModuleResponseReceived;
        public event IMResponseReceivedHandler? SwapPatientResponseReceived;
        public event IMResponseReceivedHandler? UnsubscribeResponseReceived;
        public delegate void ErrorResponseReceivedHandler(TransactionIMErrorResponse response);
        public event ErrorResponseReceivedHandler? ErrorResponseReceived;
        public event EventHandler? Closed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PipeClient" /> class.
        /// </summary>
        /// <param name="logger">Logger for the pipe client</param>
        /// <param name="pipeName">The name of the pipe to connect to</param>
        /// <param name="timeout">Max duration for async calls to operate within</param>
        public PipeClient(ILogger<PipeClient> logger, string pipeName, TimeSpan timeout)
        {
            _logger = Guard.Against.Null(logger, nameof(logger));
            _pipeName = Guard.Against.NullOrEmpty(pipeName, nameof(pipeName));
            this._timeout = timeout;
        }

        public void RemoveAllEvents()
        {
            NotificationReceived = null;
            KeyResponseReceived = null;
            SubscribeResponseReceived = null;
            DeleteResponseReceived = null;
            SwapModuleResponseReceived = null;
            SwapPatientResponseReceived = null;
            UnsubscribeResponseReceived = null;
            ErrorResponseReceived = null;
            Closed = null;
        }

        /// <summary>
        /// Subscribes the current session to ALTATEC Web.
        /// </summary>
        /// <param name="subscriptionRequest">The subscription request details</param>
        /// <param name="clientKey">Unique encryption details for the client</param>
        /// <param name="cancellationToken">Optional cancellation token</param>
        /// <returns>A Task for the completion of the Subscribe request</returns>
        /// <exception cref="TimeoutException">If the process takes too long</exception>
        /// <exception cref="ObjectDisposedException">If attepting to use the client after it has already disposed itself</exception>
        public virtual Task SubscribeAsync(SubscriptionRequest subscriptionRequest, PipeClientKey clientKey, CancellationToken cancellationToken)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null);
            }

            _logger.LogDebug("Preparing subscribe request");
            byte[] encryptedData = Array.Empty<byte>();
            var tcs = new TaskCompletionSource();

            try
            {
                encryptedData = clientKey.Encrypt(subscriptionRequest);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occured while encrypting the Subscription request");
                tcs.SetException(e);
            }

            var subscribeMessage = new TransactionIMSubscriptionRequest()
            {
                EncryptedData = encryptedData,
                EncryptedSymmetricKey = clientKey.EncryptedSymmetricKey
            };

            var message = XmlHelper.ToXml<TransactionIMBaseRequest>(subscribeMessage);

            cancellationToken.ThrowIfCancellationRequested();

            void SubscribeResponseReceivedHandler(TransactionIMResponse response)
            {
                var encryptedResponse = response.EncryptedData;

                if (encryptedResponse == null)
                {
                    _logger.LogError("Response was not encrypted");
                    return;
                }
                
                try
                {
                    var subscriptionDetails = clientKey.Decrypt<SubscriptionDetails>(encryptedResponse);
                    _logger.LogDebug("Subscriber details received: `{Response}`", XmlHelper.ToXml(subscriptionDetails));
                }
                catch (Exception e)
                {
                    _logger.LogError(e,"Error while decrypting TransactionIM response: `{Response}`", XmlHelper.ToXml(response));
                    throw;
                }
                
                SubscribeResponseReceived -= SubscribeResponseReceivedHandler;
                ErrorResponseReceived -= ErrorResponseReceivedHandler;
                tcs.SetResult();
            }

            void ErrorResponseReceivedHandler(TransactionIMErrorResponse response)
            {
                _logger.LogError("Error response received: `{Response}`", XmlHelper.ToXml(response));
                SubscribeResponseReceived -= SubscribeResponseReceivedHandler;
                ErrorResponseReceived -= ErrorResponseReceivedHandler;
                tcs.SetException(new TransactionIMException(response));
            }

            try
            {
                _logger.LogDebug("Sending subscribe request");
                SubscribeResponseReceived += SubscribeResponseReceivedHandler;
                ErrorResponseReceived += ErrorResponseReceivedHandler;
                SendMessage(message);
            }
            catch (Exception e)
            {
                RemoveAllEvents();
                _logger.LogError(e,"Error while attempting to subscribe to the ALTATEC named pipe");
                tcs.SetException(e);
            }

            return tcs.Task.WaitAsync(_timeout, cancellationToken);
        }

        /// <summary>
        /// Requests the ALTATEC Web public key to be used for encrypting the pipe client key.
        /// </summary>
        /// <param name="cancellationToken">Optional cancellation token for cancelling the call</param>
        /// <returns>A client key whose symmetric key is encrypted with the ALTATEC Web public key to facilitate ALTATEC communication</returns>
        /// <exception cref="TransactionIMException">Thrown if the ALTATEC named pipe responds with an error response</exception>
        /// <exception cref="TimeoutException">Thrown if the default time is exceeded before a response from the ALTATEC named pipe is received</exception>
        public virtual async Task<PipeClientKey> RequestKeyAsync(CancellationToken cancellationToken)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(null);
            }
            
            // A linked cancellation token is used here, to facilitate the timeout for this task.
            // Due to a dotnet default behaviour, cancellation tokens cannot be reused once the duration has passed or the task has completed
            // The named pipe resources are long lived, so the cancellation token should not be responsible for disposing them.
            // https://github.com/dotnet/runtime/issues/29970
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(_timeout);
            
            _logger.LogDebug("Creating key request");
            var keyRequest = new TransactionIMKeyRequest();
            var message = XmlHelper.ToXml<TransactionIMBaseRequest>(keyRequest);

            var tcs = new TaskCompletionSource<PipeClientKey>();
            
            void KeyResponseReceivedHandler(TransactionIMKeyResponse response)
            {
                _logger.LogDebug("Key response received");
                KeyResponseReceived -= KeyResponseReceivedHandler;
                ErrorResponseReceived -= OnKeyResponseErrorReceived;
                tcs.SetResult(new PipeClientKey(response.PublicKey!));
            }

            void OnKeyResponseErrorReceived(TransactionIMErrorResponse response)
            {
                _logger.LogError("Error response received: `{Response}`", XmlHelper.ToXml(response));
                KeyResponseReceived -= KeyResponseReceivedHandler;
                ErrorResponseReceived -= OnKeyResponseErrorReceived;
                tcs.SetException(new TransactionIMException(response));
            }
                
            KeyResponseReceived += KeyResponseReceivedHandler;
            ErrorResponseReceived += OnKeyResponseErrorReceived;
            _logger.LogDebug("Sending key request");

            try
            {
                // This call will throw if the cancellation token has already been cancelled
                // This means reusing the KeyResponseReceivedHandler is a bit dangerous,
                // so it should be defined fresh for each use of the handler
                cancellationToken.ThrowIfCancellationRequested();
                SendMessage(message);
                // Completion of the task source and receiving event may happen randomly,
                // so the pipe should remain ready to handle another key response event.
                return await tcs.Task.WaitAsync(cts.Token).ConfigureAwait(false);
            }
            finally
            {
                KeyResponseReceived -= KeyResponseReceivedHandler;
            }
        }


        public virtual void Close()
        {
            _logger.LogDebug("Closing connection to named pipe");
            Closed?.Invoke(this, EventArgs.Empty);
            RemoveAllEvents();

            try
            {
                if (_readThread != null)
                {
                    _cancellationTokenSource?.Cancel();
                    _cancellationTokenSource = null;
                    _readThread = null;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error closing connection to the named pipe");
            }
            finally
            {
                _stream?.Dispose();
                _stream = null;
                _handle?.Dispose();
                _handle = null;
            }
        }

        /// <summary>
        /// Send the provided message to the named pipe
        /// </summary>
        /// <param name="message">The message to send</param>
        private void SendMessage(string message)
        {
            if (!IsConnected())
            {
                Connect();
            }

            if (_stream == null || _handle?.IsInvalid == true)
            {
                _logger.LogError("Error occurred while connecting to the NamedPipe, encountered error code `{ErrorCode}`, ensure the pipe name is valid or AltatecWeb client is listening to the pipe", Marshal.GetLastWin32Error());
                return;
            }
            
            _logger.LogDebug("Writing to the named pipe: `{Message}`", message);

            var writer = new StreamWriter(_stream, new UTF8Encoding())
            {
                AutoFlush = true
            };

            writer.Write(message);
        }

        /// <summary>
        /// Whether the named pipe connection is already established
        /// </summary>
        /// <returns>True if the connection exists and is currently online, otherwise false to indicate the connection needs (re)creation</returns>
        private bool IsConnected()
        {
            return _stream is { CanRead: true, CanWrite: true };
        }

        private void Connect()
        {
            _logger.LogDebug("Connecting to the named pipe named `{PipeName}`", _pipeName);
            if (!OperatingSystem.IsWindows())
            {
                // kernel32 exists only on Windows; elsewhere .NET's pipe client opens the pipe of the same name.
                var pipe = new NamedPipeClientStream(".", _pipeName[(_pipeName.LastIndexOf('\\') + 1)..], PipeDirection.InOut, PipeOptions.Asynchronous);
                pipe.Connect(_timeout);
                _stream = pipe;
            }
            else
            {
                _handle = CreateFile(_pipeName, GenericRead | GenericWrite, 0, IntPtr.Zero, OpenExisting, FileFlagOverlapped, IntPtr.Zero);

                if (_handle.IsInvalid)
                {
                    var errorCode = Marshal.GetLastPInvokeError();
                    var errorMessage = Marshal.GetLastPInvokeErrorMessage();
                    _logger.LogError("Error occurred while connecting to the NamedPipe `{PipeName}`, error Code `{PipeErrorCode}` and error message `{PipeErrorMessage}`", _pipeName, errorCode, errorMessage);
                    throw new InvalidOperationException($"Could not create named pipe, encountered error `{errorMessage}` when connecting to `{_pipeName}`.");
                }

                _stream = new FileStream(_handle, FileAccess.ReadWrite, BufferSize, true);
            }
            _cancellationTokenSource = new CancellationTokenSource();

            _readThread = new Thread(() => Read(_cancellationTokenSource.Token))
            {
                IsBackground = true
            };
            _readThread.Start();
        }

        /// <summary>
        /// The read thread for the named pipe handler
        /// </summary>
        private void Read(CancellationToken cancellationToken)
        {
            if (_stream == null)
            {
                throw new InvalidOperationException("Cannot start the read thread, the named pipe does not exist");
            }
            
            try
            {
                var buffer = new byte[BufferSize];
                // The decoder keeps a character split across reads, and the text gathers the reads
                // until it holds a whole XML message.
                var decoder = new UTF8Encoding().GetDecoder();
                var chars = new char[BufferSize];
                var text = new StringBuilder();
                
                while (!cancellationToken.IsCancellationRequested)
                {
                    var bytesRead = 0;
                    
                    try { bytesRead = _stream.Read(buffer, 0, BufferSize); }
                    catch { break; }
                    
                    if (bytesRead <= 0)
                    {
                        break;
                    }

                    var read = new string(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
                    text.Append(read);
                    // A read that holds a whole message by itself starts afresh after text that
                    // never became whole.
                    var gathered = text.ToString();
                    var message = IsWholeMessage(gathered) ? gathered : IsWholeMessage(read) ? read : null;
                    if (message == null)
                    {
                        continue;
                    }

                    _logger.LogDebug("Message received on named pipe");
                    DispatchMessageReceived(message);
                    text.Clear();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error reading from named pipe");
            }
            finally
            {
                Close();
            }
        }
        
        private static bool IsWholeMessage(string message)
        {
            try
            {
                XDocument.Parse(message);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private void DispatchMessageReceived(string message)
        {
            _logger.LogDebug("Dispatching message received for message: `{Message}`", message);
            var notification = XmlHelper.Deserialize<CommonNotification>(message);

            if (notification != null)
            {
                _logger.LogDebug("Dispatching notification");
                NotificationReceived?.Invoke(notification);
                return;
            }

            var response = XmlHelper.Deserialize<TransactionIMBaseResponse>(message);
            
            switch (response?.MessageType)
            {
                case MessageType.GetPublicKey:
                    _logger.LogDebug("Dispatching Key Response Received");
                    KeyResponseReceived?.Invoke(response as TransactionIMKeyResponse);
                    break;
                
                case MessageType.Subscribe:
                    _logger.LogDebug("Dispatching Subscribe Response Received");
                    SubscribeResponseReceived?.Invoke(response as TransactionIMResponse);
                    break;
                
                case MessageType.SwapModule:
                    _logger.LogDebug("Dispatching Swap Module Response Received");
                    SwapModuleResponseReceived?.Invoke(response as TransactionIMResponse);
                    break;

                case MessageType.SwapPatient:
                    _logger.LogDebug("Dispatching Swap Patient Response Received");
                    SwapPatientResponseReceived?.Invoke(response as TransactionIMResponse);
                    break;

                case MessageType.Delete:
                    _logger.LogDebug("Dispatching Delete Response Received");
                    DeleteResponseReceived?.Invoke(response as TransactionIMResponse);
                    break;
                
                case MessageType.Unsubscribe:
                    _logger.LogDebug("Dispatching Unsubscibe Response Received");
                    UnsubscribeResponseReceived?.Invoke(response as TransactionIMResponse);
                    break;
                
                case MessageType.Error:
                    ErrorResponseReceived?.Invoke(response as TransactionIMErrorResponse);
                    RemoveAllEvents();
                    _logger.LogError("TransactionIM response: `{Message}`", message);
                    break;
                
                default:
                    _logger.LogError("Invalid data received: `{Message}`", message);
                    break; 
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing) return;
            
            Close();
            _disposed = true;
        }
    }
}
