/*
 * User display name and log-on details, held as public fields.
 */
using System;

namespace Altatec.TransactionIM.Client.Common
{
    [Serializable()]
    public class UserDetails
    {
        public string DisplayName;
        
        public UserLogOnDetails UserLogOnDetails;
    }
}
