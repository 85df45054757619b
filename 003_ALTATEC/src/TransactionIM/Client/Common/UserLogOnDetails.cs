using System;

namespace Altatec.TransactionIM.Client.Common
{
    /// <summary>
    /// Both Has flags treat whitespace-only values as missing. Being get-only, XmlSerializer does
    /// not serialize them.
    /// </summary>
    [Serializable]
    public class UserLogOnDetails
    {
        public string? SmartcardToken { get; set; }
        
        public string? UserLogOnName { get; set; }
        
        /// <summary>
        /// Determines whether the current instance has a non-empty UserLogOnName.
        /// </summary>
        public bool HasUserLogOnName => !string.IsNullOrWhiteSpace(UserLogOnName);
        
        /// <summary>
        /// Determines whether the current instance has a non-empty SmartcardToken which means that its a smartcard logon.
        /// </summary>
        public bool HasSmartcardToken => !string.IsNullOrWhiteSpace(SmartcardToken);
    }
}
