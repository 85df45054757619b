/*
 * Exception raised when the pipe returns an error response. The response-based constructor keeps
 * only EventDescription as the message, so the event code and interaction id are lost.
 */
using Altatec.TransactionIM.Client.Common.Responses;
using System;

namespace ALTATEC.Integration.NamedPipes.Client
{
    public class TransactionIMException: Exception
    {
        public TransactionIMException()
        {
        }

        public TransactionIMException(TransactionIMErrorResponse response): base(response.EventDescription)
        {
        }

        public TransactionIMException(string message) : base(message)
        {
        }

        public TransactionIMException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
