/*
 * Turns either an exception or a broadcast from the service into a time, a header line and a
 * readable message for display. The constructor rejects any other argument type, keeps the
 * argument, and then fills the three fields in order. Each setter chooses its branch by the
 * argument's runtime type. For broadcasts the message depends on BroadcastType, and the argument
 * must also be the derived args class that matches it.
 */
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;

namespace ALTATEC.Integration.NamedPipes.Client
{
    public class NotificationInfo<T>
        : INotificationInfo
        where T : class
    {
        /// <summary>
        /// Set once in the constructor, while the header and message stay publicly settable.
        /// </summary>
        public DateTime Time { get; private set; }
        
        public string NotificationHeader { get; set; }
        
        public string NotificationMessage { get; set; }
        
        public T NotificationObject { get; private set; }

        public NotificationInfo(T args)
        {
            // T only limits the argument to a reference type, so the allowed kinds are checked
            // here at run time; for example, an Exception subclass is accepted but a string throws
            // InvalidDataException.
            if (!(args is Exception) && !(args is BroadcastArgs))
                throw new InvalidDataException($"Cannot process the type {(args).GetType()}");

            NotificationObject = args;
            SetTime(args);
            SetNotificationHeader(args);
            SetNotificationMessage(args);
        }

        private void SetTime(T args)
        {
            if (args is Exception)
            {
                // An exception carries no time of its own, so the local time at construction is
                // used.
                Time = DateTime.Now;
            }
            else if (args is BroadcastArgs)
            {
                var broadcastArgs = (args as BroadcastArgs);
                Time = broadcastArgs.Time;
            }
        }

        private void SetNotificationHeader(T args)
        {
            if (args is Exception)
            {
                var exception = (args as Exception);
                // Type's ToString gives the full name, for example
                // System.InvalidOperationException.
                NotificationHeader = $"[Exception type] : {exception.GetType()}";
            }
            else if (args is BroadcastArgs)
            {
                var broadcastArgs = (args as BroadcastArgs);
                NotificationHeader = $"[Subscriber Identifier] : {broadcastArgs.SubscriberIdentifier.ToString()}";
            }
        }

        private void SetNotificationMessage(T args)
        {
            if (args is Exception)
            {
                var exception = (args as Exception);
                NotificationMessage = exception.Message;
            }
            else if (args is BroadcastArgs)
            {
                var broadcastArgs = (args as BroadcastArgs);
                // The broadcast type decides which derived class is expected. When the object is
                // not that class, the matching InvalidCastException is thrown, and a broadcast
                // type not listed here throws NotImplementedException, so construction fails in
                // either case.
                switch (broadcastArgs.BroadcastType)
                {
                    case BroadcastType.ModuleChanged:
                        var moduleChange = (args as ModuleChangedArgs);
                        if (moduleChange != null)
                        {
                            // Null, empty and whitespace-only names all count as no module
                            // selected.
                            if (string.IsNullOrWhiteSpace(moduleChange.ModuleName))
                            {
                                NotificationMessage = "No module selected";
                            }
                            else
                            {
                                NotificationMessage = $"Module has changed (Current module: {(moduleChange.ModuleName ?? string.Empty)})";
                            }
                        }
                        else
                        {
                            throw new InvalidCastException("Expecting ModuleChangedArgs type");
                        }
                        break;
                    case BroadcastType.PatientChanged:
                        var patientChange = (args as PatientChangedArgs);
                        if (patientChange != null)
                        {
                            // Two ways to check if no patient is selected
                            if (patientChange.PatientIdentifiers == null || !patientChange.PatientIdentifiers.Any())
                            {
                                NotificationMessage = "No patient selected";
                                // This break leaves the whole switch, so the identifier scan below
                                // is skipped.
                                break;
                            }
                            string internalGuid = string.Empty;
                            string nhsNumber = string.Empty;
                            // Each identifier of a known type overwrites any earlier one of that
                            // type, so the last of each kind wins, and a kind never seen stays
                            // empty; for example, InternalGuid "g1" then NhsNumber "n1" give "Nhs
                            // No: n1, Guid: g1".
                            foreach (var identifier in patientChange.PatientIdentifiers)
                            {
                                if (identifier.PatientIdentificationType == PatientIdentificationType.InternalGuid)
                                {
                                    internalGuid = identifier.PatientIdentifierToken;
                                }
                                else if (identifier.PatientIdentificationType == PatientIdentificationType.NhsNumber)
                                {
                                    nhsNumber = identifier.PatientIdentifierToken;
                                }
                            }
                            NotificationMessage = $"Patient has changed (Current patient Nhs No: {nhsNumber}, Guid: {internalGuid})";
                        }
                        else
                        {
                            throw new InvalidCastException("Expecting PatientChangedArgs type");
                        }
                        break;
                    case BroadcastType.SubscriberRemoved:
                        var subscriberRemoved = (args as SubscriberRemovedArgs);
                        if (subscriberRemoved != null)
                        {
                            NotificationMessage = $"Subscriber is removed by Transaction IM server (Reason: {subscriberRemoved.Reason})";
                        }
                        else
                        {
                            throw new InvalidCastException("Expecting SubscriberRemovedArgs type");
                        }
                        break;
                    case BroadcastType.SessionStatusChanged:
                        var sessionStatusChange = (args as SessionStatusChangedArgs);
                        if (sessionStatusChange != null)
                        {
                            NotificationMessage = $"Session is {(sessionStatusChange.IsSessionLocked ? "locked" : "unlocked")}";
                        }
                        else
                        {
                            throw new InvalidCastException("Expecting SessionStatusChangedArgs type");
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
