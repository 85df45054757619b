/*
 * Base for parsed TPP replies: it keeps the reader for subclasses, reads the shared
 * ClientIntegrationResponse header fields, and offers an audit dictionary that subclasses extend.
 */
using System.Collections.Generic;

using Ardalis.GuardClauses;

using Ixtarex.Toolbar.Client.Integration.Tpp;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public abstract class TppResponseMessage
    {
        protected TppResponseMessage(TppXmlReader xmlReader)
        {
            Reader = Guard.Against.Null(xmlReader);

            // When ReadElementText gives null, the property becomes an empty string, so these
            // header properties are never null.
            DeviceId = xmlReader.ReadElementText("./ClientIntegrationResponse/DeviceID") ?? string.Empty;
            RequestUID = xmlReader.ReadElementText("./ClientIntegrationResponse/RequestUID") ?? string.Empty;
            Function = xmlReader.ReadElementText("./ClientIntegrationResponse/Function") ?? string.Empty;
            FunctionVersion = xmlReader.ReadElementText("./ClientIntegrationResponse/FunctionVersion") ?? string.Empty;
            ResponseUID = xmlReader.ReadElementText("./ClientIntegrationResponse/ResponseUID") ?? string.Empty;
        }

        protected TppXmlReader Reader { get; }

        public string DeviceId { get; }
        public string RequestUID { get; }
        public string Function { get; }
        public string FunctionVersion { get; }
        public string ResponseUID { get; }

        /// <summary>
        /// Builds a new dictionary on each call and lets subclasses add to it.
        /// </summary>
        public Dictionary<string, object?> GetAuditItems()
        {
            var auditItems = new Dictionary<string, object?>();
            AddAdditionalAuditItems(auditItems);
            return auditItems;
        }

        protected virtual void AddAdditionalAuditItems(Dictionary<string, object?> auditItems) { }
    }
}
