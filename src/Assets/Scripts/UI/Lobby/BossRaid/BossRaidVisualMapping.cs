/*
 * Pairs a boss key with its lobby and detail sprites. Matches compares keys ignoring case and
 * fails if either key is null or empty.
 */
using System;
using UnityEngine;

[Serializable]
public class BossRaidVisualMapping
{
    public string bossKey;
    public Sprite lobbyIcon;
    public Sprite detailArtwork;

    public bool Matches(string key)
    {
        return !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(bossKey) && bossKey.Equals(key, StringComparison.OrdinalIgnoreCase);
    }
}
