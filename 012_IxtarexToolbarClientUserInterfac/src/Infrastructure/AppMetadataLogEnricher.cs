/*
 * Adds the app version, patient administration system, client id and organisation id as properties
 * on each Serilog event. The values are read from App.Metadata at the moment each event is
 * enriched, and while a value is absent, events simply lack that pair of properties.
 */
using System;
using System.Runtime.CompilerServices;

using Ixtarex.Toolbar.Client.Registration.Storage;

using Serilog.Core;
using Serilog.Events;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class AppMetadataLogEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var appVersionMaybe = App.Metadata.Version;
        var credentialsMaybe = App.Metadata.Credentials;

        // AddPropertyIfAbsent keeps any property of the same name already on the event, so a value
        // logged explicitly wins over these.
        if (appVersionMaybe.HasValue)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("toolbar-app-version", appVersionMaybe.Value.Version));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("toolbar-app-pas", appVersionMaybe.Value.PatientAdministrationSystem));
        }

        if (credentialsMaybe.HasValue)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("toolbar-registered-client-id", credentialsMaybe.Value.ClientId));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("toolbar-registered-organisation-id", credentialsMaybe.Value.OrganisationId));
        }
    }
}
