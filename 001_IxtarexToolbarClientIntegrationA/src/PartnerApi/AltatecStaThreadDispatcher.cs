/*
 * Wraps a PatientAccessALTATECWebV4_3Class COM object so that every call on it runs on one
 * dedicated thread, which on Windows is put in a single-threaded apartment. The constructor starts
 * that thread and blocks until the thread has either created the object or failed to. After that,
 * the thread serves a blocking queue of actions. Each interface member packages its COM call as an
 * action, queues it, and blocks the calling thread until the dispatcher thread has run it; it then
 * copies the return value and out-parameters back to the caller. Dispose closes the queue, lets
 * actions already queued finish, waits a bounded time for the thread, and the thread releases the
 * COM object itself before it exits.
 */
using EM_PACC;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;

/// <summary>
/// Implements the same interface as the COM object it wraps, so callers can use it in place of that
/// object from any thread. All members share one queue and one thread, so concurrent calls are
/// serialized and run one at a time in the order their actions were added.
/// </summary>
public class AltatecStaThreadDispatcher : IPatientAccessALTATECWebV4_3, IDisposable
{
    /// <summary>
    /// Holds the work for the dispatcher thread. With its default backing queue, items are taken
    /// first in, first out. Wrapper methods add to it, and only Run takes from it.
    /// </summary>
    private readonly BlockingCollection<Action> _queue = new();
    /// <summary>
    /// Signalled exactly once by Run, either after the COM object is created or after creation
    /// failed. The constructor blocks on it.
    /// </summary>
    private readonly ManualResetEventSlim _initialized = new();
    /// <summary>
    /// Used only from the dispatcher thread, to log failures that happen outside a caller's own
    /// request.
    /// </summary>
    private readonly ILogger<AltatecStaThreadDispatcher> _logger;
    /// <summary>
    /// Runs Run for the lifetime of the instance. It is the only thread that creates, calls or
    /// releases the COM object.
    /// </summary>
    private readonly Thread _staThread;
    /// <summary>
    /// Assigned and used only on the dispatcher thread. The wrapper lambdas use the null-forgiving
    /// operator because the constructor returns only after this assignment succeeded.
    /// </summary>
    private IPatientAccessALTATECWebV4_3? _altatec;
    /// <summary>
    /// Written by Dispose on the caller's thread and read by the loop on the dispatcher thread.
    /// Volatile makes the cleared value visible there without a lock.
    /// </summary>
    private volatile bool _running = true;
    /// <summary>
    /// Set only by Dispose. Wrappers check it before queueing so that calls after disposal throw
    /// ObjectDisposedException instead of waiting.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Set on the STA thread when the COM object cannot be created, before the constructor is
    /// released.
    /// </summary>
    private Exception? _initException;

    public AltatecStaThreadDispatcher(ILogger<AltatecStaThreadDispatcher> logger)
    {
        // Validated before the thread starts, because Run logs through it and a null logger would
        // only fail later, on the dispatcher thread.
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        
        // Run becomes the thread body. It does not return until the queue has been closed and
        // drained.
        _staThread = new Thread(Run)
        {
            IsBackground = true, // don't block process exit
            Name = "STA Dispatcher Thread"
        };
        
        // The apartment state must be set before Start; it cannot be changed once the thread is
        // running. Apartments exist only on Windows; elsewhere the thread runs without one.
        if (OperatingSystem.IsWindows()) _staThread.SetApartmentState(ApartmentState.STA);
        // Started before the wait below. Creation of the COM object happens inside Run, on this
        // thread, not on the constructing thread.
        _staThread.Start();

        // Wait until COM object is created
        _initialized.Wait();
        // _initException is written before _initialized is set, and is read only after Wait
        // returns. A failure on the dispatcher thread therefore surfaces here as an
        // InvalidOperationException wrapping the original error, and no instance is handed out.
        if (_initException != null)
            throw new InvalidOperationException("Failed to create the COM object.", _initException);
    }

    /// <summary>
    /// Body of the dispatcher thread. It creates the COM object, signals the constructor, then runs
    /// queued actions until Dispose clears _running and closes the queue. After that it drains any
    /// leftovers, and finally releases the COM object on the same thread that created it.
    /// </summary>
    private void Run()
    {
        try
        {
            // Created on the dispatcher thread so that the object lives in this thread's
            // apartment. Every later call is routed back here through the queue.
            _altatec = new PatientAccessALTATECWebV4_3Class();
            // Signalled only after _altatec is assigned, so once the constructor returns, every
            // queued lambda can read the field.
            _initialized.Set();

            // Loops until Dispose clears _running. Dispose clears it before closing the queue, so
            // a take that returns false is followed by a loop test that fails.
            while (_running)
            {
                try
                {
                    // With an infinite timeout, TryTake returns false only once the queue has been
                    // marked complete and is empty. The continue then goes back to the loop test,
                    // which ends the loop after Dispose.
                    if (!_queue.TryTake(out var action, Timeout.Infinite))
                        continue;

                    // If Dispose ran while this item was being taken, the item still runs so that
                    // its caller stops waiting. The loop then ends, and the drain below handles
                    // anything still queued.
                    if (!_running) // Check again in case Dispose was called while waiting
                    {
                        action();
                        break;
                    }

                    // Actions built by InvokeOnStaThread catch their own exceptions and hand them
                    // to the waiting caller, so normally nothing escapes here.
                    action();
                }
                catch (Exception ex)
                {
                    // Anything that does escape, whether from an action or from the take, is
                    // logged, and the loop goes on to the next item rather than ending the thread.
                    _logger.LogError(ex, "Failed to dequeue action");
                }
            }

            // Actions queued before CompleteAdding still run, so their callers are released.
            try
            {
                // GetConsumingEnumerable yields the remaining items and ends once the queue is
                // both complete and empty. That state holds because Dispose calls CompleteAdding
                // before joining this thread.
                foreach (var pending in _queue.GetConsumingEnumerable())
                    pending();
            }
            catch (Exception ex)
            {
                // Logged instead of rethrown, so the thread still reaches the finally block and
                // releases the COM object.
                _logger.LogError(ex, "Failed to dequeue action");
            }
        }
        catch (Exception ex) when (!_initialized.IsSet)
        {
            // The filter matches only while the constructor is still waiting, which in practice
            // means creating the COM object failed. The error is stored first and then the event
            // is set, so the constructor sees it. _altatec stays null, so the finally block skips
            // the release.
            _initException = ex;
            _initialized.Set();
        }
        finally
        {
            // Clean up COM object
            if (_altatec != null && Marshal.IsComObject(_altatec))
            {
                // Marshal.IsComObject guards this call, because ReleaseComObject throws for an
                // object that is not a runtime-callable wrapper.
                try
                {
                    // Runs on the thread that created the object, as the last step of the thread's
                    // life. No queued action can use _altatec after this.
                    Marshal.ReleaseComObject(_altatec);
                }
                catch (Exception ex)
                {
                    // A failed release is only logged. The thread is already ending and there is
                    // no caller to report it to.
                    _logger.LogError(ex, "Error releasing COM object");
                }
            }
        }
    }

    #region STA Dispatch Helpers

    /// <summary>
    /// Runs func on the dispatcher thread and blocks the calling thread until it finishes. Example:
    /// Logon called from a worker thread queues the lambda, the dispatcher thread runs it and calls
    /// SetResult, and GetResult here then returns the same value. Calling this from code that is
    /// itself running on the dispatcher thread would wait on an item queued behind the current one,
    /// which never runs.
    /// </summary>
    private T InvokeOnStaThread<T>(Func<T> func)
    {
        // This is a fast path. The catch around Add below covers Dispose happening between this
        // check and the Add.
        if (_disposed) throw new ObjectDisposedException(nameof(AltatecStaThreadDispatcher));

        // Carries the result or the exception from the dispatcher thread back to this blocked
        // caller.
        var tcs = new TaskCompletionSource<T>();
        try
        {
            // The added lambda captures func and tcs. It always completes tcs, with a value or an
            // error, so the wait below ends once the item is run.
            _queue.Add(() =>
            {
                try
                {
                    // func runs on the dispatcher thread, and its result completes the task there.
                    tcs.SetResult(func());
                }
                catch (Exception ex)
                {
                    // The COM call's exception is stored in the task instead of reaching the
                    // dispatcher loop. It is rethrown on the caller's thread.
                    tcs.SetException(ex);
                }
            });
        }
        catch (InvalidOperationException) when (_disposed)
        {
            // After CompleteAdding, Add throws InvalidOperationException. When disposal caused
            // that, it is reported as ObjectDisposedException, the same as the check above.
            throw new ObjectDisposedException(nameof(AltatecStaThreadDispatcher));
        }
        // GetAwaiter().GetResult() rethrows the stored exception itself rather than wrapping it in
        // an AggregateException, so callers see the COM call's own exception type.
        return tcs.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Same flow as the generic overload, for calls that return nothing. A non-generic
    /// TaskCompletionSource signals completion.
    /// </summary>
    private void InvokeOnStaThread(Action action)
    {
        // Fast-path disposal check, as in the generic overload.
        if (_disposed) throw new ObjectDisposedException(nameof(AltatecStaThreadDispatcher));

        // The task is completed only after action returns, so the caller resumes after the COM
        // call has finished.
        var tcs = new TaskCompletionSource();
        try
        {
            // The queued lambda always completes tcs, either after action returns or with the
            // exception it threw.
            _queue.Add(() =>
            {
                try
                {
                    action();
                    // Reached only if action returned without throwing.
                    tcs.SetResult();
                }
                catch (Exception ex)
                {
                    // Stored in the task and rethrown on the caller's thread, not logged by the
                    // dispatcher loop.
                    tcs.SetException(ex);
                }
            });
        }
        catch (InvalidOperationException) when (_disposed)
        {
            // Disposal during Add surfaces as ObjectDisposedException, matching the generic
            // overload.
            throw new ObjectDisposedException(nameof(AltatecStaThreadDispatcher));
        }
        // Blocks until the dispatcher thread has run the action, then rethrows its exception if
        // there was one.
        tcs.Task.GetAwaiter().GetResult();
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Stops the dispatcher thread and frees the synchronization objects. The COM object is
    /// released on the dispatcher thread itself as Run exits, not here.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls return at once, so the queue and event are disposed only once.
        if (_disposed) return;
        
        // Set first so that new wrapper calls fail fast with ObjectDisposedException.
        _disposed = true;
        // Cleared before CompleteAdding, so the dispatcher loop, when woken by the closed queue,
        // finds _running false and leaves.
        _running = false;

        // Signal the queue to stop
        _queue.CompleteAdding();

        // Wait for the thread to finish with a timeout
        if (_staThread.IsAlive)
        {
            // Waits at most ten seconds. If a queued COM call is still running after that, Dispose
            // continues without waiting further for the thread.
            _staThread.Join(TimeSpan.FromSeconds(10));
        }

        // Disposed after the join, by which time the dispatcher thread has normally finished
        // taking from it.
        _queue.Dispose();
        // Only the constructor waits on this event, and it returned long ago, so nothing is left
        // waiting on it.
        _initialized.Dispose();
    }

    #endregion

    #region IPatientAccessALTATECWebV4_3 Implementation

    /// <summary>
    /// Pattern shared by every wrapper below. C# lambdas cannot capture out or ref parameters, so
    /// the call writes into captured locals, and the locals are copied to the parameters only after
    /// InvokeOnStaThread has returned. If the COM call throws, the exception comes out of
    /// InvokeOnStaThread and the out-parameters are never assigned from the locals.
    /// </summary>
    public object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome)
    {
        // These locals start as null. They hold whatever the COM call writes while it runs on the
        // dispatcher thread.
        object? localSessionID = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.Logon(loginID, userName, password, out localSessionID, out localError, out localOutcome));
        // Safe to read here because InvokeOnStaThread returned only after the action on the
        // dispatcher thread had completed.
        sessionID = localSessionID;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetPatientSequence(string sessionID, int lastPatient, int number, out object Patients, out object error, out object outcome)
    {
        object? localPatients = null, localError = null, localOutcome = null;
        // The arguments are captured by the lambda and passed through to the COM call unchanged.
        var result = InvokeOnStaThread(() => _altatec!.GetPatientSequence(sessionID, lastPatient, number, out localPatients, out localError, out localOutcome));
        Patients = localPatients;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetChangedPatients(string sessionID, string timelastaccessed, out object Patients, out object error, out object outcome)
    {
        object? localPatients = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetChangedPatients(sessionID, timelastaccessed, out localPatients, out localError, out localOutcome));
        Patients = localPatients;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// This overload has six out-parameters, all of them carried back through the same local-copy
    /// pattern.
    /// </summary>
    public object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome)
    {
        object? localCDB = null, localProductName = null, localVersion = null, localLoginID = null, localError = null, localOutcome = null;
        // The call blocks until the dispatcher thread has run it. The locals then hold its six
        // outputs.
        var result = InvokeOnStaThread(() => _altatec!.Initialize(applicationType, address, uci, volumeGroup, databaseName, out localCDB, out localProductName, out localVersion, out localLoginID, out localError, out localOutcome));
        CDB = localCDB;
        productName = localProductName;
        version = localVersion;
        loginID = localLoginID;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome)
    {
        object? localMatches = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetMatchedPatient(sessionID, matchTerm, out localMatches, out localError, out localOutcome));
        matches = localMatches;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome)
    {
        object? localMedicalRecord = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetMedicalRecord(sessionID, number, out localMedicalRecord, out localError, out localOutcome));
        MedicalRecord = localMedicalRecord;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome)
    {
        object? localOrganisation = null, localError = null, localOutcome = null;
        // A single session argument, with three outputs copied back after the call.
        var result = InvokeOnStaThread(() => _altatec!.GetOrganisation(sessionID, out localOrganisation, out localError, out localOutcome));
        organisation = localOrganisation;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
    {
        object? localError = null, localOutcome = null;
        // This call has only error and outcome outputs besides the return value.
        var result = InvokeOnStaThread(() => _altatec!.FileRecord(sessionID, accessPassword, patientID, xml, attachmentPath, out localError, out localOutcome));
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome)
    {
        object? localUserDetails = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetCurrentUser(sessionID, out localUserDetails, out localError, out localOutcome));
        UserDetails = localUserDetails;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetPatientDemographics(string sessionID, int number, out object DemographicRecord, out object error, out object outcome)
    {
        object? localDemographicRecord = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetPatientDemographics(sessionID, number, out localDemographicRecord, out localError, out localOutcome));
        DemographicRecord = localDemographicRecord;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// The int output starts at 0 in its local, and the COM call's value replaces it on the
    /// dispatcher thread.
    /// </summary>
    public object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome)
    {
        int localNumber = 0;
        object? localError = null, localOutcome = null;
        // The integer output is captured by reference in the lambda like the object outputs, then
        // copied to number after the call.
        var result = InvokeOnStaThread(() => _altatec!.GetCurrentPatientID(sessionID, out localNumber, out localError, out localOutcome));
        number = localNumber;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object SetAppointmentStatus(string sessionID, int appointmentID, int status, out object error, out object outcome)
    {
        object? localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.SetAppointmentStatus(sessionID, appointmentID, status, out localError, out localOutcome));
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome)
    {
        object? localMatches = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetAttachmentData(sessionID, patientID, out localMatches, out localError, out localOutcome));
        matches = localMatches;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome)
    {
        object? localBooked = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetBookedPatients(sessionID, within, before, out localBooked, out localError, out localOutcome));
        booked = localBooked;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public void Logout()
    {
        // Uses the non-generic InvokeOnStaThread, since this call returns nothing. Exceptions from
        // it are still rethrown here.
        InvokeOnStaThread(() => _altatec!.Logout());
    }

    public object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object PatientsXML, out object error, out object outcome)
    {
        object? localPatientsXML = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetChangedPatientsMR(sessionID, DateTimeStartFrom, out localPatientsXML, out localError, out localOutcome));
        PatientsXML = localPatientsXML;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetCodedRecord(string sessionID, int patientID, out object CodedRecordXML, out object error, out object outcome)
    {
        object? localCodedRecordXML = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetCodedRecord(sessionID, patientID, out localCodedRecordXML, out localError, out localOutcome));
        CodedRecordXML = localCodedRecordXML;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome)
    {
        object? localEventsXML = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetEvents(sessionID, patientID, Days, out localEventsXML, out localError, out localOutcome));
        EventsXML = localEventsXML;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// Same flow as Initialize, with one more input and a seventh output, sessionID, copied back
    /// last.
    /// </summary>
    public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
    {
        object? localCDB = null, localProductName = null, localVersion = null, localLoginID = null, localError = null, localOutcome = null, localSessionID = null;
        // All seven outputs are written into captured locals on the dispatcher thread and copied
        // back after the wait.
        var result = InvokeOnStaThread(() => _altatec!.InitializeWithID(applicationType, address, uci, volumeGroup, databaseName, SupplierID, out localCDB, out localProductName, out localVersion, out localLoginID, out localError, out localOutcome, out localSessionID));
        CDB = localCDB;
        productName = localProductName;
        version = localVersion;
        loginID = localLoginID;
        error = localError;
        outcome = localOutcome;
        sessionID = localSessionID;
        return result;
    }

    public object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome)
    {
        object? localMedicationIssues = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetMedicationIssues(sessionID, patientID, Days, out localMedicationIssues, out localError, out localOutcome));
        MedicationIssues = localMedicationIssues;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome)
    {
        object? localSentIn = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetSentIn(sessionID, within, before, appsite, out localSentIn, out localError, out localOutcome));
        sentin = localSentIn;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome)
    {
        object? localArrived = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetArrived(sessionID, within, before, appsite, out localArrived, out localError, out localOutcome));
        arrived = localArrived;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome)
    {
        object? localXMLResult = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetBase64AttachmentData(CurrentSessionID, patientID, DDSGuid, out localXMLResult, out localError, out localOutcome));
        XMLResult = localXMLResult;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// These parameters are ref, not out. The caller's current values are copied into locals, the
    /// COM call may read and replace them, and the final values are copied back.
    /// </summary>
    public object GetAttachments(string sessionID, int patientID, ref object matches, ref object error, ref object outcome)
    {
        // The incoming values are copied into locals because the ref parameters themselves cannot
        // be captured by the lambda.
        object localMatches = matches;
        object localError = error;
        object localOutcome = outcome;
        
        // The locals are passed by ref to the COM call, so its changes land in them on the
        // dispatcher thread.
        var result = InvokeOnStaThread(() => _altatec!.GetAttachments(sessionID, patientID, ref localMatches, ref localError, ref localOutcome));
        
        // Written back only after a successful call. If the call throws, the caller keeps its
        // original values.
        matches = localMatches;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object BookAppointment(string sessionID, int SlotId, string patientID, string reason, string bookedBy, string bookingNote, out object slot, out object error, out object outcome)
    {
        object? localSlot = null, localError = null, localOutcome = null;
        // Six inputs are passed through, and three outputs are copied back after the call.
        var result = InvokeOnStaThread(() => _altatec!.BookAppointment(sessionID, SlotId, patientID, reason, bookedBy, bookingNote, out localSlot, out localError, out localOutcome));
        slot = localSlot;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object CancelAppointment(string sessionID, int SlotId, string patientID, out object vError, out object outcome)
    {
        object? localvError = null, localOutcome = null;
        // The local is named after the vError parameter and follows the same copy-back as the
        // error outputs elsewhere.
        var result = InvokeOnStaThread(() => _altatec!.CancelAppointment(sessionID, SlotId, patientID, out localvError, out localOutcome));
        vError = localvError;
        outcome = localOutcome;
        return result;
    }

    public object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object vAppointmentConfiguration, out object vError, out object outcome)
    {
        object? localAppointmentConfiguration = null, localError = null, localOutcome = null;
        // The date arguments are passed through as strings. Any parsing of them happens in the COM
        // call.
        var result = InvokeOnStaThread(() => _altatec!.GetAppointmentConfiguration(sessionID, startDate, endDate, out localAppointmentConfiguration, out localError, out localOutcome));
        vAppointmentConfiguration = localAppointmentConfiguration;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetAppointmentSessions(string sessionID, int appsite, string slotType, string startDate, string endDate, out object vAppointmentSessions, out object vError, out object outcome)
    {
        object? localAppointmentSessions = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetAppointmentSessions(sessionID, appsite, slotType, startDate, endDate, out localAppointmentSessions, out localError, out localOutcome));
        vAppointmentSessions = localAppointmentSessions;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object vPatientAppointments, out object vError, out object outcome)
    {
        object? localPatientAppointments = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetPatientAppointments(sessionID, patientID, startDate, endDate, out localPatientAppointments, out localError, out localOutcome));
        vPatientAppointments = localPatientAppointments;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetSlotsForSession(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome)
    {
        object? localSlotsForSession = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetSlotsForSession(sessionID, appointmentSessionID, out localSlotsForSession, out localError, out localOutcome));
        vSlotsForSession = localSlotsForSession;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetUserByID(string sessionID, int DBID, out object vUserDetails, out object vError, out object outcome)
    {
        object? localUserDetails = null, localError = null, localOutcome = null;
        // The integer DBID is passed through unchanged, and the outputs are copied back as in the
        // other wrappers.
        var result = InvokeOnStaThread(() => _altatec!.GetUserByID(sessionID, DBID, out localUserDetails, out localError, out localOutcome));
        vUserDetails = localUserDetails;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    public object SetAppointmentStatusEx(string sessionID, int SlotId, string patientID, int status, out object vError, out object outcome)
    {
        object? localvError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.SetAppointmentStatusEx(sessionID, SlotId, patientID, status, out localvError, out localOutcome));
        vError = localvError;
        outcome = localOutcome;
        return result;
    }

    public object SetSlotType(string sessionID, int SlotId, string newType, string text, out object vError, out object outcome)
    {
        object? localvError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.SetSlotType(sessionID, SlotId, newType, text, out localvError, out localOutcome));
        vError = localvError;
        outcome = localOutcome;
        return result;
    }

    public object SwapPatient(string sessionID, int patientID, out object error, out object outcome)
    {
        object? localError = null, localOutcome = null;
        // Only error and outcome are returned through parameters.
        var result = InvokeOnStaThread(() => _altatec!.SwapPatient(sessionID, patientID, out localError, out localOutcome));
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetPatientSearches(string sessionID, string Guid, string Site, string ReportType, out object PatientList, out object error, out object outcome)
    {
        object? localPatientList = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetPatientSearches(sessionID, Guid, Site, ReportType, out localPatientList, out localError, out localOutcome));
        PatientList = localPatientList;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetOrganisationV2(string sessionID, out object organisation, out object error, out object outcome)
    {
        object? localOrganisation = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetOrganisationV2(sessionID, out localOrganisation, out localError, out localOutcome));
        organisation = localOrganisation;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object vSlotsForSession, out object vError, out object outcome)
    {
        object? localSlotsForSession = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetSlotsForSessionV2(sessionID, appointmentSessionID, out localSlotsForSession, out localError, out localOutcome));
        vSlotsForSession = localSlotsForSession;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    public object SetSlotNotes(string sessionID, int SlotId, string notes, out object slotInfo, out object error, out object outcome)
    {
        object? localSlotInfo = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.SetSlotNotes(sessionID, SlotId, notes, out localSlotInfo, out localError, out localOutcome));
        slotInfo = localSlotInfo;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object AddSlotComment(string sessionID, int SlotId, string comment, out object slotInfo, out object error, out object outcome)
    {
        object? localSlotInfo = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.AddSlotComment(sessionID, SlotId, comment, out localSlotInfo, out localError, out localOutcome));
        slotInfo = localSlotInfo;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetBookedPatientsV2(string sessionID, int within, int before, out object booked, out object error, out object outcome)
    {
        object? localBooked = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetBookedPatientsV2(sessionID, within, before, out localBooked, out localError, out localOutcome));
        booked = localBooked;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetPatientAppointmentsV2(string sessionID, string patientID, string startDate, string endDate, out object vPatientAppointments, out object vError, out object outcome)
    {
        object? localPatientAppointments = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetPatientAppointmentsV2(sessionID, patientID, startDate, endDate, out localPatientAppointments, out localError, out localOutcome));
        vPatientAppointments = localPatientAppointments;
        vError = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// Same ref handling as GetAttachments. The caller's values go in, and the final values are
    /// copied back only if the call does not throw.
    /// </summary>
    public object GetAttachmentsV2(string sessionID, int patientID, ref object matches, ref object error, ref object outcome)
    {
        object localMatches = matches;
        object localError = error;
        object localOutcome = outcome;
        
        // Runs on the dispatcher thread with locals passed by ref, as in GetAttachments.
        var result = InvokeOnStaThread(() => _altatec!.GetAttachmentsV2(sessionID, patientID, ref localMatches, ref localError, ref localOutcome));
        
        matches = localMatches;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    public object GetBase64AttachmentDataV2(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome)
    {
        object? localXMLResult = null, localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.GetBase64AttachmentDataV2(CurrentSessionID, patientID, DDSGuid, out localXMLResult, out localError, out localOutcome));
        XMLResult = localXMLResult;
        error = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// Here outcome comes before error, both in the parameter list and in the call, and the
    /// copy-back follows that order.
    /// </summary>
    public object UpdateAttachment(string sessionID, string patientID, string attachmentGuid, int provisional, int pfsVisbile, out object outcome, out object error)
    {
        object? localOutcome = null, localError = null;
        var result = InvokeOnStaThread(() => _altatec!.UpdateAttachment(sessionID, patientID, attachmentGuid, provisional, pfsVisbile, out localOutcome, out localError));
        outcome = localOutcome;
        error = localError;
        return result;
    }

    /// <summary>
    /// Passes the add and remove strings through unchanged, and copies back error and outcome.
    /// </summary>
    public object ManageSessionHolders(string sessionID, int appointmentSessionHolderId, string addSessionHolder, string removeSessionHolder, out object error, out object outcome)
    {
        object? localError = null, localOutcome = null;
        var result = InvokeOnStaThread(() => _altatec!.ManageSessionHolders(sessionID, appointmentSessionHolderId, addSessionHolder, removeSessionHolder, out localError, out localOutcome));
        error = localError;
        outcome = localOutcome;
        return result;
    }

    /// <summary>
    /// Every read is a full round trip through the queue, and blocks until the dispatcher thread
    /// returns the value. Reading it after Dispose throws ObjectDisposedException.
    /// </summary>
    public string ServerAddress => InvokeOnStaThread(() => _altatec!.ServerAddress);

    /// <summary>
    /// Read fresh from the COM object on each access, not cached by this class.
    /// </summary>
    public string CurrentSessionID => InvokeOnStaThread(() => _altatec!.CurrentSessionID);

    /// <summary>
    /// Like the other properties, it blocks until the dispatcher thread has read the value.
    /// </summary>
    public string CurrentDataBaseName => InvokeOnStaThread(() => _altatec!.CurrentDataBaseName);

    #endregion
}
