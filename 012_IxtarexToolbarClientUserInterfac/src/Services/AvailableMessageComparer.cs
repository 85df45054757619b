/*
 * Treats two AvailableMessage values as equal when their Id values are equal, whatever their
 * references are. Two nulls count as equal, and a null never equals a non-null message.
 */
using System.Diagnostics.CodeAnalysis;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

public class AvailableMessageComparer : IEqualityComparer<AvailableMessage>
{
    public bool Equals(AvailableMessage? x, AvailableMessage? y)
    {
        if (x is null && y is null)
        {
            return true;
        }

        if (x is null)
        {
            return false;
        }

        if (y is null)
        {
            return false;
        }

        return x.Id.Equals(y.Id);
    }

    public int GetHashCode(
#pragma warning disable CS8767
        AvailableMessage obj) //nullability mismatch between the definition of this method in base class vs implementation
#pragma warning restore CS8767
    {
        // Hashes only the Id, which is the same field Equals compares, so messages that are equal
        // always land in the same hash bucket.
        return obj.Id.GetHashCode();
    }
}
