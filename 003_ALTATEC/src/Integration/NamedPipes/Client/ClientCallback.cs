using Altatec.TransactionIM.Client.Common.Broadcast;

namespace ALTATEC.Integration.NamedPipes.Client
{
    /// <summary>
    /// This is a just a singleton to allow access to the callback proxy object
    /// </summary>
    public class ClientCallback
    {
        /// <summary>
        /// Created on first access rather than at type load.
        /// </summary>
        private static ClientCallback _instance;

        public static ClientCallback Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ClientCallback();

                return _instance;
            }
        }

        // There is no need for exception handling at developers side as this method is invoked from the service
        public void OnNotify(Notification notification)
        {
            try
            {
                // A null notification ends the call quietly, because the exception thrown here is
                // caught below.
                if (notification == null)
                    throw new ArgumentNullException(nameof(notification));

                var encryptedArgs = notification.EncryptedNotification;
            }
            catch (Exception)
            {
            }
        }
    }
}
