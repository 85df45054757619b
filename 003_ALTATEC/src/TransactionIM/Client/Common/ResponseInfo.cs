/*
 * Wraps a non-null server result or exception and reports its kind and a display message.
 */
namespace ALTATEC.TransactionIM.Client.Common
{
    public class ResponseInfo<T>
        :
        IResponseInfo
    {
        public T ResponseObject => _object;

        private readonly T _object;

        public ResponseInfo(T objectInstance)
        {
            // Null is rejected up front, so the ToString call in ResponseMessage always has an
            // object to work on.
            if (objectInstance == null)
                throw new ArgumentNullException(nameof(objectInstance));

            _object = objectInstance;
        }

        public ResponseType ResponseType => _object is Exception ? ResponseType.Exception : ResponseType.ServerResponse;

        public string ResponseMessage
        {
            get
            {
                // An exception gives its type name and message on separate tab-indented lines;
                // anything else uses ToString.
                var message = (_object is Exception)
                    ? $"Exception type :\n\t{(_object as Exception).GetType().Name}\nMessage :\n\t{(_object as Exception).Message}"
                    : _object.ToString();
                return message;
            }
        }
    }
}
