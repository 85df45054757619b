/*
 * Base for TPP client integration requests. It holds the envelope fields and serialises them to an
 * XML string, while each subclass writes its own function parameters, supplies audit items and
 * builds its matching response type from a TppXmlReader. A fresh RequestUid is generated for each
 * instance, so every request object carries its own id.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Ardalis.GuardClauses;

using Ixtarex.Toolbar.Client.Integration.Tpp.Messages;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Messages
{
    public abstract class TppRequestMessage<TResponse> where TResponse : TppResponseMessage
    {
        protected const string Namespace = null;
        protected const string Prefix = null;

        /// <summary>
        /// Function name, version and API key must be non-blank or the guard throws; device id and
        /// version are stored unchecked.
        /// </summary>
        protected TppRequestMessage(string functionName, string functionVersion, string apiKey, string deviceVersion, string deviceId)
        {
            FunctionName = Guard.Against.NullOrWhiteSpace(functionName);
            FunctionVersion = Guard.Against.NullOrWhiteSpace(functionVersion);
            ApiKey = Guard.Against.NullOrWhiteSpace(apiKey);

            DeviceId = deviceId;
            DeviceVersion = deviceVersion;
        }

        public string FunctionName { get; }
        public string FunctionVersion { get; }
        public string ApiKey { get; }
        public string DeviceId { get; }
        public string DeviceVersion { get; }

        /// <summary>
        /// Generated once when the object is created, so writing the same request twice sends the
        /// same RequestUID.
        /// </summary>
        public Guid RequestUid { get; } = Guid.NewGuid();

        public virtual string WriteXml()
        {
            var xmlWriterSettings = new XmlWriterSettings
            {
                CloseOutput = false,
                Indent = true,
                Async = true,
                Encoding = System.Text.Encoding.UTF8,
                OmitXmlDeclaration = false
            };

            var messageBuilder = new System.Text.StringBuilder();
            using (var messageWriter = XmlWriter.Create(messageBuilder, xmlWriterSettings))
            {
                // Envelope order is APIKey, DeviceID, DeviceVersion, RequestUID, Function and
                // FunctionVersion, then FunctionParameters wrapping the subclass body.
                messageWriter.WriteStartElement(null, "ClientIntegrationRequest", null);
                messageWriter.WriteElementString(null, "APIKey", null, ApiKey);
                messageWriter.WriteElementString(null, "DeviceID", null, DeviceId);
                messageWriter.WriteElementString(null, "DeviceVersion", null, DeviceVersion);
                messageWriter.WriteElementString(null, "RequestUID", null, RequestUid.ToString());
                messageWriter.WriteElementString(null, "Function", null, FunctionName);
                messageWriter.WriteElementString(null, "FunctionVersion", null, FunctionVersion);

                messageWriter.WriteStartElement(null, "FunctionParameters", null);
                WriteFunctionParameters(messageWriter);
                messageWriter.WriteEndElement();
                messageWriter.WriteEndElement();
                // Flush pushes buffered output into the StringBuilder before it is read, and the
                // string is taken inside the using block, before the writer is disposed.
                messageWriter.Flush();
                return messageBuilder.ToString();
            }
        }

        /// <summary>
        /// Starts from an empty dictionary on each call; subclasses fill it through
        /// AddAdditionalAuditItems.
        /// </summary>
        public Dictionary<string, object?> GetAuditItems()
        {
            var auditItems = new Dictionary<string, object?>();
            AddAdditionalAuditItems(auditItems);
            return auditItems;
        }

        protected abstract void WriteFunctionParameters(XmlWriter xmlWriter);

        protected virtual void AddAdditionalAuditItems(Dictionary<string, object?> auditItems) { }

        /// <summary>
        /// Turns a parsed reply into this request's response type, tying each request to its
        /// response class.
        /// </summary>
        protected internal abstract TResponse CreateResponse(TppXmlReader xmlReader);
    }
}
