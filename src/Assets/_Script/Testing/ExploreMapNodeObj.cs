/*
 * Describes one explore map cell: its grid position, an integer status matched against four status
 * constants, and a drop type string with item name and quantity. The predicates classify the drop
 * by comparing dropType after normalization, so spelling variants match. They also combine status
 * with drop kind to decide whether a node blocks its neighbours and by what radius.
 */
using System;

[Serializable]
public class ExploreMapNodeObj
{
    public const int NODE_UNEXPLORED = 0;
    public const int NODE_EXPLORED = 1;
    public const int NODE_BLOCKED = 2;
    public const int NODE_PENDING = 3;
    public const int CHIMERA_BLOCKING_RADIUS = 1;
    public const int BOSS_CHIMERA_BLOCKING_RADIUS = 2;

    public int xPos;
    public int yPos;
    public int status;

    public string dropType;
    public string itemName;
    public int itemQuantity;

    public bool IsUnexplored() {
        return status == NODE_UNEXPLORED;
    }

    public bool IsExplored() {
        return status == NODE_EXPLORED;
    }

    public bool IsBlocked() {
        return status == NODE_BLOCKED;
    }

    public bool IsPendingAction() {
        return status == NODE_PENDING;
    }

    /// <summary>
    /// Only a blocked node whose drop is a plain chimera or any boss kind blocks its neighbours; an
    /// explored chimera does not.
    /// </summary>
    public bool BlocksNeighbourNodes() {
        return IsBlocked() && (IsChimera () || IsBoss());
    }

    /// <summary>
    /// Returns 2 for any boss kind, 1 for a plain chimera and 0 for any other drop, regardless of
    /// status. Use BlocksNeighbourNodes to know whether the radius applies.
    /// </summary>
    public int GetBlockingRadius() {
        if (IsBoss()) {
            return BOSS_CHIMERA_BLOCKING_RADIUS;
        }

        if (IsChimera()) {
            return CHIMERA_BLOCKING_RADIUS;
        }

        return 0;
    }
    public bool IsItemDrop() {
        return HasDropType("Item") || HasDropType("Loot");
    }

    public bool IsChimera() {
        return HasDropType("Chimera");
    }

    public bool IsDefeatedChimera() {
        return IsExplored() && IsChimera();
    }

    public bool IsTrap() {
        return HasDropType("Trap");
    }
    public bool IsTrapBroken() {
        return HasDropType("TrapBroken");
    }

    public bool IsShrine() {
        return HasDropType("Shrine");
    }

    public bool IsBossChimera() {
        return HasDropType("BossChimera") || HasDropType("Boss");
    }

    public bool IsBossThornberry() {
        return HasDropType("BossThornberry");
    }

    public bool IsBoss() {
        return IsBossChimera() || IsBossThornberry() || IsBossGhost();
    }

    public bool IsBossGhost() {
        return HasDropType("BossGhost");
    }

    public bool IsSpecialDrop() {
        return IsChimera() || IsTrap() || IsTrapBroken() || IsShrine() || IsBoss();
    }

    /// <summary>
    /// Both sides are normalized, so a dropType of "Trap_Broken" or "trap broken" matches
    /// "TrapBroken". It does not match "Trap", because the whole strings are compared.
    /// </summary>
    public bool HasDropType(string expectedDropType) {
        return Normalize(dropType).Equals(Normalize(expectedDropType));
    }

    /// <summary>
    /// Null and empty both map to "", so a node with no drop type matches no non-empty expected
    /// type.
    /// </summary>
    private static string Normalize(string value) {
        if (string.IsNullOrEmpty(value)) {
            return "";
        }

        return value.Replace("_", "").Replace("-", "").Replace(" ", "").ToLowerInvariant();
    }

}
