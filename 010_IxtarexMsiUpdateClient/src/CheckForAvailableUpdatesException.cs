/*
 * Exception type for a failed update check: UpdateChecker wraps HTTP, parsing and timeout failures
 * in it and keeps the cause as the inner exception.
 */
namespace Ixtarex.Msi.Update.Client
{
    public class CheckForAvailableUpdatesException : Exception
    {
        public CheckForAvailableUpdatesException(): base()
        {

        }

        public CheckForAvailableUpdatesException(string message) : base(message)
        {
            
        }

        public CheckForAvailableUpdatesException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
