/*
 * Serializable outcome of one battle action from a source player to a target player. It covers
 * damage, critical and dodge flags, stolen and healed health, shield, ignored defense and
 * shield-break factor, and board resource changes as gem modifiers. Conversions and steals are
 * lists of modifiers, while gain, destroy and break are single modifiers. shouldTrigger starts
 * true and both end flags start false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BattleActionResult {
    public PlayerState sourcePlayer;
    public PlayerState targetPlayer;

    public float breakShieldFactor;
    public int attackDamage;
    public bool isCritical = false;
    public bool isDodged = false;
    public int stealHealthDamage;
    public int stealHealthHeal;
    public int healAmount;
    public int shieldAmount;
    public float ignoreDefense;

    public List<BoardModifier> convertResourcesReduce = new List<BoardModifier>();
    public List<BoardModifier> convertResourcesGain = new List<BoardModifier>();
    public List<BoardModifier> stealResourcesReduce = new List<BoardModifier>();
    public List<BoardModifier> stealResourcesGain = new List<BoardModifier>();

    public BoardModifier gainResources;
    public BoardModifier destroyResources;
    public BoardModifier breakBoardGems;

    public bool shouldTrigger = true;
    public bool endsTurn;
    public bool enableInputOnEnd = false;
}
