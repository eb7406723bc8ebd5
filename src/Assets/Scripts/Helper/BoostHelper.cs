using UnityEngine;

/// <summary>
/// Boosts granted by an active Atia's Blessing, growing with the blessing streak
/// (a fraction: 0.1 = +10%, added to the other active multipliers).
/// </summary>
public static class BoostHelper
{
    private const float AXP_BOOST_PER_STREAK = 0.1f;
    private const float SHARD_BOOST_PER_STREAK = 0.1f;
    private const int MAX_BOOST_STREAK = 10;

    public static float GetAxpBoost(int streak)
    {
        return Mathf.Clamp(streak, 0, MAX_BOOST_STREAK) * AXP_BOOST_PER_STREAK;
    }

    public static float GetShardBoost(int streak)
    {
        return Mathf.Clamp(streak, 0, MAX_BOOST_STREAK) * SHARD_BOOST_PER_STREAK;
    }
}
