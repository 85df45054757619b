/*
 * MediatR notification that the current subject changed, where Maybe allows no subject; the
 * one-argument constructor stamps DateTimeOffset.UtcNow as the effective time.
 */
using System;
using CSharpFunctionalExtensions;
using MediatR;

namespace Ixtarex.Toolbar.Client.Integration.Events
{
    public record SubjectContextChangedEvent(Maybe<LocalPatientInstance> Subject, DateTimeOffset EffectiveTime)
        : INotification
    {
        public SubjectContextChangedEvent(Maybe<LocalPatientInstance> subject)
            : this(subject, DateTimeOffset.UtcNow) { }
    }
}
