/*
 * Checks offer time windows against a caller-supplied now, treating a start or end date of zero or
 * less as unset.
 */
using UnityEngine;

public class OfferHelper {
    public static bool HasExpiry(OfferBaseObj offerBase, long now) {
        if (offerBase.endDate <= 0) {
            return false;
        }
        if (offerBase.endDate < now) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both bounds are inclusive: now equal to startDate or endDate still counts as valid.
    /// </summary>
    public static bool IsValidOffer(OfferBaseObj offerBase, long now) {
        if (offerBase.startDate > 0 && now < offerBase.startDate) {
            return false;
        }
        if (offerBase.endDate > 0 && now > offerBase.endDate) {
            return false;
        }
        return true;
    }
}
