/*
 * Holds the live state of one two-player battle on a Unity component and drives its turn flow.
 * InitializeBattle sets up both players, the board, the speed-ordered turn sequence, starting
 * shields, game modes and boss raid health in a fixed order. NextAxie is then called once per turn
 * and moves through turnSequence via NextTurnIndex, which starts a new round on wrap-around and
 * applies round-based damage scaling and mode effects. Each turn is recorded as a TurnStateLog
 * with start and end snapshots of both players. ConvertToStateData packs the players, the
 * sequence, the gem data and those logs into a BattleStateHeader.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleState : MonoBehaviour
{
    /// <summary>
    /// Battle type label, copied verbatim into the BattleStateHeader by ConvertToStateData.
    /// </summary>
    public string type = "WildHunt";

    public BattleStatus status;

    public PlayerState currentPlayer;   // current player turn
    public PlayerState targetPlayer;    // target player to execute actions

    public AxieState currentAxie;       // current axie turn

    public List<AxieState> turnSequence;        // Turn sequence ordered by Axies Speed
    public BoardState board;

    public PlayerState player1;
    public PlayerState player2;

    /// <summary>
    /// Within this class this is assigned only by NextRound, which recomputes it from the base and
    /// per-turn values below.
    /// </summary>
    public float damageModifier = 1;
    public float baseDamageModifier = 1;
    public float damageModifierPerTurn = 0.25f;
    /// <summary>
    /// Amount passed to board.AddPowerBlockModifiers at each new round, only while roundCount is at
    /// most maxPowerBlockModifierTurns.
    /// </summary>
    public int powerBlockModifierPerTurn = 5;
    public int maxPowerBlockModifierTurns = 20;

    /// <summary>
    /// Set while a skill cast is in progress, from InitiateSkillCast until EndSkillCast.
    /// </summary>
    public bool isAnimating;

    public int roundCount;          // Round
    public int turnCount;           // Every Axie having the same turn count had the same turn
    public int turnSequenceIndex;   // Index of Turn. This will be used for getting current axie turn in TurnSequence
    /// <summary>
    /// Raid HP the battle opened with, taken from the clamped remaining HP in
    /// ApplyBossRaidRuntimeHealth.
    /// </summary>
    public int bossRaidStartingHealth;

    /// <summary>
    /// Combo total for the current turn; NextAxie clears it and AddCombo feeds it into the current
    /// player's best streak.
    /// </summary>
    public int comboCounter;

    public bool isEnded;

    /// <summary>
    /// Log of the turn in progress, or null between LogEndTurn and the next LogStartTurn.
    /// </summary>
    public TurnStateLog currentTurnState;
    public List<TurnStateLog> turnStateLogs;
    public List<ModeBaseObj> gameModes;

    /// <summary>
    /// Shares one mode list with the board and both players; InitializeGameModes and
    /// ExecuteNextRoundEffects read this field, so it must be set before they run.
    /// </summary>
    public void SetGameModes(List<ModeBaseObj> gameModes)
    {
        this.gameModes = gameModes;

        board.SetGameModes(gameModes);
        player1.SetGameModes(gameModes);
        player2.SetGameModes(gameModes);
    }

    /// <summary>
    /// Builds the turn order from both players' occupied slots, player1 first, then sorts it by
    /// speed.
    /// </summary>
    public void InitializeTurnSequence()
    {
        turnSequence = new List<AxieState>();

        for (int i = 0; i < player1.axies.Count; i++)
        {
            AxieState axieState = player1.axies[i];
            if (axieState.hasAxie)
            {
                AddConfiguredTurns(axieState);
            }
        }

        for (int i = 0; i < player2.axies.Count; i++)
        {
            AxieState axieState = player2.axies[i];
            if (axieState.hasAxie)
            {
                AddConfiguredTurns(axieState);
            }
        }

        // Sorted by finalSpeed, highest first; ties go to the lower numeric axie id, and an id
        // that does not parse counts as 1. List.Sort is not stable, so entries that compare equal,
        // such as two unparseable ids at the same speed, may come out in either order.
        turnSequence.Sort((x, y) =>
        {
            int speedCompare = y.finalSpeed.CompareTo(x.finalSpeed);
            if (speedCompare == 0)
            {
                if (!int.TryParse(x.axie.id, out int idX))
                    idX = 1;

                if (!int.TryParse(y.axie.id, out int idY))
                    idY = 1;

                return idX.CompareTo(idY);
            }
            else
                return speedCompare;
        });
    }

    /// <summary>
    /// Adds an axie once per configured turn and never fewer than once, so turns of 0 or 3 give one
    /// or three entries and a multi-turn axie acts several times per round.
    /// </summary>
    private void AddConfiguredTurns(AxieState axieState)
    {
        int turns = (axieState != null && axieState.axie != null)
            ? Mathf.Max(1, axieState.axie.turns)
            : 1;

        for (int sequenceIndex = 0; sequenceIndex < turns; sequenceIndex++)
        {
            turnSequence.Add(axieState);
        }
    }

    public void ResetComboCounter()
    {
        comboCounter = 0;
    }

    /// <summary>
    /// Adds to this turn's combo and keeps the player's best: a counter of 2 plus 3 gives 5, which
    /// replaces a streak of 4 but not one of 6.
    /// </summary>
    public void AddCombo(int comboCount)
    {
        comboCounter += comboCount;
        if(currentPlayer.playerComboStreak < comboCounter)
        {
            currentPlayer.playerComboStreak = comboCounter;
        }
    }

    public void NextRound()
    {
        roundCount += 1;

        // Linear scaling by round: with base 1 and 0.25 per round, round 1 gives 1.0 and round 3
        // gives 1.5.
        damageModifier = baseDamageModifier + (damageModifierPerTurn * (roundCount - 1));

        // Add power block modifiers up to the max power block modifier rounds
        if (roundCount <= maxPowerBlockModifierTurns)
        {
            board.AddPowerBlockModifiers(powerBlockModifierPerTurn);
        }
        // Mode effects run after the round counter and modifier are updated, so Bloodmoon sees the
        // new round.
        ExecuteNextRoundEffects();
    }

    /// <summary>
    /// Applies each active game mode's per-round effect to both players, in the order Nullshield,
    /// Bloodmoon, Mana-Void, Mana-Swap.
    /// </summary>
    public void ExecuteNextRoundEffects()
    {
        // Nullshield
        if (ModeHelper.HasMode(gameModes, ModeType.Nullshield))
        {
            float shieldFactor = ModeHelper.GetModeFactor(gameModes, ModeType.Nullshield);
            player1.RemoveShield(shieldFactor);
            player2.RemoveShield(shieldFactor);
        }

        // Bloodmoon
        if (ModeHelper.HasMode(gameModes, ModeType.Bloodmoon))
        {
            // The loss grows each round: a factor of 0.1 at round 3 gives a loss of 0.2 and a max
            // health factor of 0.8, while round 1 gives 1.0.
            float healthLoss = ModeHelper.GetModeFactor(gameModes, ModeType.Bloodmoon) * (roundCount - 1);
            float healthFactor = 1 - healthLoss;

            player1.SetMaxHealthFactor(healthFactor);
            player2.SetMaxHealthFactor(healthFactor);
        }

        // Mana-Void
        if (ModeHelper.HasMode(gameModes, ModeType.ManaVoid))
        {
            float manaLoss = ModeHelper.GetModeFactor(gameModes, ModeType.ManaVoid);

            player1.ManaVoid(manaLoss);
            player2.ManaVoid(manaLoss);
        }

        // Mana-Swap
        if (ModeHelper.HasMode(gameModes, ModeType.ManaSwap))
        {
            // Both snapshots of the first three resources are taken before either ManaSwap call,
            // so player2 receives player1's pre-swap values.
            BoardModifier resource1 = new BoardModifier(player1.resources[0], player1.resources[1], player1.resources[2], 0);
            BoardModifier resource2 = new BoardModifier(player2.resources[0], player2.resources[1], player2.resources[2], 0);

            player1.ManaSwap(resource2, resource1);
            player2.ManaSwap(resource1, resource2);
        }

    }

    /// <summary>
    /// Order matters here: axies must exist before the turn sequence and shields are built, and
    /// game modes and Mana Core effects run after the starting shield.
    /// </summary>
    public void InitializeBattle(AxieBattleUIController uiController)
    {
        currentTurnState = null;
        turnStateLogs = new List<TurnStateLog>();

        // Assign player indexes
        player1.playerIndex = 1;
        player2.playerIndex = 2;

        // Initialize axies
        player1.InitializeAxies(player2.GetPassiveEnemyDebuffModifiers());
        player2.InitializeAxies(player1.GetPassiveEnemyDebuffModifiers());
        // Applied right after axie setup so that player2 carries raid health through the setup
        // steps that follow.
        ApplyBossRaidRuntimeHealth();

        // Initialize Board
        board.SetupBoardModifiers();

        // Initialize turn sequence
        InitializeTurnSequence();
        uiController.InitializeTurnDisplay(turnSequence);

        // Add initial shield gain
        InitializeShield();

        // Initialize game modes
        InitializeGameModes();

        // Apply Mana Core battle-start effects after mode resource rewrites.
        player1.ApplyManaCoreStartEffects();
        player2.ApplyManaCoreStartEffects();
        // Applied again after the modes and Mana Core effects, so any change they made to
        // player2's health, such as Weakstart, is overwritten by the shared raid values.
        ApplyBossRaidRuntimeHealth();

        // Gem counters restart at five zeros after all setup steps.
        board.gemStats = new int[5];

        uiController.SyncDamageModifier();
        uiController.InitializeBossDamageCounter();
    }

    /// <summary>
    /// Does nothing outside boss raids; in a boss raid, missing or invalid raid data only logs an
    /// error and leaves player2's health as it was.
    /// </summary>
    private void ApplyBossRaidRuntimeHealth()
    {
        if (AxieSessionHelper.GetBattleType() != BattleType.BossRaid)
        {
            return;
        }

        if (!ApplyBossRaidRuntimeHealth(AxieSessionHelper.GetBossRaidContext()))
        {
            Debug.LogError("Boss Raid battle cannot initialize without valid shared raid HP.");
        }
    }

    /// <summary>
    /// Returns false without changes when player2 or the data is missing, or when max HP is not
    /// positive. Remaining HP is clamped to 0..max, so 3500 of 3000 becomes 3000, and the shield
    /// cap is half of max, rounded, so a max of 3000 gives 1500.
    /// </summary>
    public bool ApplyBossRaidRuntimeHealth(BossRaidData raidData)
    {
        if (player2 == null || raidData == null)
        {
            return false;
        }

        int maxHp = raidData.GetMaxHp();
        if (maxHp <= 0)
        {
            return false;
        }

        int remainingHp = Mathf.Clamp(raidData.GetRemainingHp(), 0, maxHp);
        bossRaidStartingHealth = remainingHp;
        player2.originalMaxHealth = maxHp;
        player2.maxHealth = maxHp;
        player2.maxShield = Mathf.RoundToInt(maxHp * 0.5f);
        player2.currentHealth = remainingHp;
        return true;
    }

    public void InitializeGameModes()
    {
        // Headstrong
        if (ModeHelper.HasMode(gameModes, ModeType.Headstrong))
        {
            // The factor is cast to int, dropping any fraction, and granted equally to the first
            // three resource types with the fourth at 0.
            int headstrongStart = (int)ModeHelper.GetModeFactor(gameModes, ModeType.Headstrong);
            
            BoardModifier resources = new BoardModifier();
            resources.gemModifiers = new int[] { headstrongStart, headstrongStart, headstrongStart, 0 };

            player1.GainResources(resources, false);
            player2.GainResources(resources, false);
        }

        // Weakstart
        if (ModeHelper.HasMode(gameModes, ModeType.Weakstart))
        {
            float healthFactor = ModeHelper.GetModeFactor(gameModes, ModeType.Weakstart);

            player1.SetCurrentHealth(healthFactor);
            player2.SetCurrentHealth(healthFactor);
        }
    }

    /// <summary>
    /// Sums each axie's shield effect per side, including slots without an axie, and grants a
    /// side's total only when it is positive.
    /// </summary>
    public void InitializeShield()
    {
        int player1Shield = 0;
        int player2Shield = 0;

        List<AxieState> axieList = player1.axies;
        for (int i = 0; i < axieList.Count; i++)
        {
            BattleActionResult actionResult = axieList[i].CalculateShieldEffect(1);
            player1Shield += actionResult.shieldAmount;

        }

        axieList = player2.axies;
        for (int i = 0; i < axieList.Count; i++)
        {
            BattleActionResult actionResult = axieList[i].CalculateShieldEffect(1);
            player2Shield += actionResult.shieldAmount;
        }

        if (player1Shield > 0)
        {
            player1.GainShield(player1Shield);
        }

        if (player2Shield > 0)
        {
            player2.GainShield(player2Shield);
        }
    }

    /// <summary>
    /// Advances one turn: with six entries, index 5 becomes 6, wraps to 0 and starts a new round,
    /// while turnCount never wraps.
    /// </summary>
    public int NextTurnIndex()
    {
        turnCount += 1;              // turn count is common for every axie that just had the same turn order or index
        turnSequenceIndex += 1;     // index of turn that wraps around at the end. Used for getting the next axie Turn of TurnSequence list

        // Check when turn index exceeded the end of list (TurnSequence)
        if (turnSequenceIndex >= turnSequence.Count)
        {
            turnSequenceIndex = 0;

            // Go to next round
            NextRound();
        }

        return turnSequenceIndex;
    }

    /// <summary>
    /// Order per turn: close the previous turn's log, advance, pick the acting axie and its side,
    /// reset both players' skills and the combo, then open the new log so its start snapshot
    /// reflects the new turn.
    /// </summary>
    public void NextAxie(AxieBattleUIController uiController)
    {
        LogEndTurn();

        // isang beses lang pagsunod i-execute
        if (currentPlayer != null)
        {
            // Skipped while currentPlayer is null, so the first call uses
            // turnSequence[turnSequenceIndex] without advancing.
            NextTurnIndex();     // move to next turn order
        }

        uiController.SetCurrentTurnIndicator(turnSequenceIndex);
        uiController.SyncDamageModifier();
        AxieState axieState = turnSequence[turnSequenceIndex];
        currentAxie = axieState;
        PlayerState player = axieState.playerState;

        uiController.SetAxieTurnIndicator(currentAxie);

        // Only the acting side's input controller is enabled, and the other side becomes the
        // target.
        if (player1.Equals(player))
        {
            player1.inputController.SetActive(true);
            player2.inputController.SetActive(false);

            currentPlayer = player1;
            targetPlayer = player2;

        }
        else
        {
            player1.inputController.SetActive(false);
            player2.inputController.SetActive(true);

            currentPlayer = player2;
            targetPlayer = player1;

        }

        // Reset skill for all player
        player1.ResetSkill();
        player2.ResetSkill();
        player1.ResetSkillCastCount();
        player2.ResetSkillCastCount();
        player1.RefreshSkillReady();
        player2.RefreshSkillReady();

        ResetComboCounter();

        LogStartTurn();
    }

    /// <summary>
    /// Combines both players' passive modifiers into a new BoardModifier.
    /// </summary>
    public BoardModifier GetPassiveBoardModifiers()
    {
        BoardModifier boardModifier = new BoardModifier();

        boardModifier.MergeModifier(player1.GetPassiveBoardModifiers());
        boardModifier.MergeModifier(player2.GetPassiveBoardModifiers());

        return boardModifier;
    }

    /// <summary>
    /// Input for both sides is turned off and isAnimating is set before the resource check; the
    /// cast and the resource consumption event happen only when the axie's player has the required
    /// resources.
    /// </summary>
    public void InitiateSkillCast(AxieState axieState)
    {
        player2.inputController.SetActive(false);
        player1.inputController.SetActive(false);

        isAnimating = true;

        if (axieState.VerifyResourceRequired(axieState.playerState.resources))
        {
            BattleEventHelper.EnqueueEvent(new ConsumeResourcesEvent(axieState.realTimeSkillRequirement));
            currentPlayer.InitiateSkillCast(axieState);
        }
    }

    /// <summary>
    /// Gives input back to the current player only and ends the animating state.
    /// </summary>
    public void EndSkillCast()
    {
        currentPlayer.inputController.SetActive(true);
        targetPlayer.inputController.SetActive(false);

        isAnimating = false;
    }


    // Turn LOG
    public void LogStartTurn()
    {
        currentTurnState = new TurnStateLog();
        currentTurnState.turnCount = turnCount;
        currentTurnState.roundCount = roundCount;
        currentTurnState.playerTurn = currentPlayer.playerIndex;
        currentTurnState.axieTurn = turnSequenceIndex;
        // Summary layout: health, shield, then resources 0, 1 and 2; axieTurn above holds the
        // sequence index, not an axie id.
        currentTurnState.player1StartSummary = new int[] { player1.currentHealth, player1.currentShield, player1.resources[0], player1.resources[1], player1.resources[2] };
        currentTurnState.player2StartSummary = new int[] { player2.currentHealth, player2.currentShield, player2.resources[0], player2.resources[1], player2.resources[2] };
    }

    public void LogTurnEvent(EventStateLog eventStateLog)
    {
        // Events that arrive with no open turn are dropped, and the events list is created on
        // first use.
        if(currentTurnState != null)
        {
            if(currentTurnState.events == null)
            {
                currentTurnState.events = new List<EventStateLog>();
            }
            currentTurnState.events.Add(eventStateLog);
        }
    }

    public void LogEndTurn()
    {
        // Closes the open turn once: it is stored and then set to null, so repeated calls add
        // nothing.
        if(currentTurnState != null)
        {
            currentTurnState.player1EndSummary = new int[] { player1.currentHealth, player1.currentShield, player1.resources[0], player1.resources[1], player1.resources[2] };
            currentTurnState.player2EndSummary = new int[] { player2.currentHealth, player2.currentShield, player2.resources[0], player2.resources[1], player2.resources[2] };

            turnStateLogs.Add(currentTurnState);

            currentTurnState = null;
        }
    }

    /// <summary>
    /// Builds the serializable battle summary; gemStats and turnStateLogs are assigned by
    /// reference, so later changes to them show in the header.
    /// </summary>
    public BattleStateHeader ConvertToStateData()
    {
        BattleStateHeader battleStateHeader = new BattleStateHeader();
        battleStateHeader.type = type;
        battleStateHeader.player1 = player1.ConvertToStateData();
        battleStateHeader.player2 = player2.ConvertToStateData();

        battleStateHeader.turnSequence = ConvertTurnSequenceToAxieIds();
        battleStateHeader.gemStats = board.gemStats;
        BoardModifier boardModifer = board.boardModifier;
        // Only the first four gem modifiers are copied as gem probabilities.
        battleStateHeader.gemProbability = new int[] { boardModifer.gemModifiers[0], boardModifer.gemModifiers[1], boardModifer.gemModifiers[2], boardModifer.gemModifiers[3] };
        battleStateHeader.turns = turnStateLogs;

        return battleStateHeader;
    }

    /// <summary>
    /// Gives one id per sequence entry in turn order, so a multi-turn axie appears more than once;
    /// null entries give an empty id, and a null or empty sequence gives an empty array.
    /// </summary>
    private string[] ConvertTurnSequenceToAxieIds()
    {
        if (turnSequence == null || turnSequence.Count == 0)
        {
            return new string[0];
        }

        string[] axieIds = new string[turnSequence.Count];
        for (int i = 0; i < turnSequence.Count; i++)
        {
            AxieState axieState = turnSequence[i];
            axieIds[i] = (axieState != null && axieState.axie != null) ? axieState.axie.id : "";
        }

        return axieIds;
    }



}
