/*
 * Describes one toolbar widget as a record with hand-written equality and hashing, so the
 * subscribed events list is compared by content rather than by reference. Alert status and custom
 * icon are left out of equality, hashing and deconstruction, so widgets differing only there count
 * as equal.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client
{
    public record Widget
    {
        private WidgetAlertStatus _alertStatus;

        public Widget(
            int Order,
            WidgetId Id,
            WidgetName Name,
            WidgetIcon Icon,
            WidgetRequirements Requirements,
            WidgetThirdParty ThirdParty,
            IReadOnlyList<WidgetSubscriptionEvent> SubscribedEvents)
        {
            this.Order = Order;
            this.Id = Id;
            this.Name = Name;
            this.Icon = Icon;
            this.Requirements = Requirements;
            this.ThirdParty = ThirdParty;
            this.SubscribedEvents = SubscribedEvents;
            _alertStatus = WidgetAlertStatus.None;
        }

        public int Order { get; init; }
        public WidgetId Id { get; init; }
        public WidgetName Name { get; init; }
        public WidgetIcon Icon { get; init; }
        public WidgetRequirements Requirements { get; init; }
        public WidgetThirdParty ThirdParty { get; init; }
        public IReadOnlyList<WidgetSubscriptionEvent> SubscribedEvents { get; init; }
        /// <summary>
        /// This is the only property settable after construction; it starts at None, and changing
        /// it leaves equality and hash unaffected.
        /// </summary>
        public WidgetAlertStatus AlertStatus { get => _alertStatus; set => _alertStatus = value; }
        /// <summary>
        /// The constructor never sets this, so it stays null unless supplied through an initializer
        /// or with expression.
        /// </summary>
        public WidgetCustomIcon CustomIcon { get; init; }

        public virtual bool Equals(Widget? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // SequenceEqual is order-sensitive, so the same events listed in another order make
            // two widgets unequal.
            return
                Order == other.Order
                && Id.Equals(other.Id)
                && Name.Equals(other.Name)
                && Icon.Equals(other.Icon)
                && Requirements.Equals(other.Requirements)
                && ThirdParty.Equals(other.ThirdParty)
                && SubscribedEvents.SequenceEqual(other.SubscribedEvents);
        }

        public override int GetHashCode()
        {
            var hash = HashCode.Combine(
                Order,
                Id,
                Name,
                Icon,
                Requirements,
                ThirdParty);

            // XOR folding ignores order, which stays consistent with the stricter ordered
            // equality; equal pairs cancel out, so events [A, A] hash the same as no events.
            if (SubscribedEvents is not null)
            {
                foreach (var @event in SubscribedEvents)
                {
                    hash ^= @event.GetHashCode();
                }
            }

            return hash;
        }

        public void Deconstruct(
            out int Order,
            out WidgetId Id,
            out WidgetName Name,
            out WidgetIcon Icon,
            out WidgetRequirements Requirements,
            out WidgetThirdParty ThirdParty,
            out IReadOnlyList<WidgetSubscriptionEvent> SubscribedEvents)
        {
            Order = this.Order;
            Id = this.Id;
            Name = this.Name;
            Icon = this.Icon;
            Requirements = this.Requirements;
            ThirdParty = this.ThirdParty;
            SubscribedEvents = this.SubscribedEvents;
        }
    }
}
