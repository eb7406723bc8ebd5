/*
 * Moves resources from the target player to the source player one modifier pair at a time, pausing
 * on the battle timer after each pair. StartEvent only checks that both lists are non-empty and
 * resets the state. Each ProgressEvent call then either applies the pair at processingIndex and
 * starts the timer, or, once the timer has stopped, advances the index. Totals of everything taken
 * and given are merged for the state log, and the event completes when the index passes the end of
 * the reduce list.
 */
#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: steal the resources from opposite player.
/// </summary>

[System.Serializable]
public class StealResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    /// <summary>
    /// processingIndex selects the current pair, and processing is true while that pair's timer is
    /// running; both are reset in StartEvent.
    /// </summary>
    public int processingIndex = 0;
    public bool processing = false;

    /// <summary>
    /// Running totals of all clamped reduce and gain modifiers; they are created in StartEvent and
    /// stay null until then.
    /// </summary>
    BoardModifier totalResourceReduce;
    BoardModifier totalResourceGain;

    public StealResourcesEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            // End the event, game was ended
            status = BattleEventStatus.Completed;
            return true;
        }

        if (actionResult.stealResourcesReduce.Count > 0 && actionResult.stealResourcesGain.Count > 0)
        {
            totalResourceReduce = new BoardModifier();
            totalResourceGain = new BoardModifier();
            processingIndex = 0;
            processing = false;
            status = BattleEventStatus.Progressing;
            return false;
        }

        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            // End the event, game was ended
            status = BattleEventStatus.Completed;
            return true;
        }

        if (processing)
        {
            if (controller.battleTimer.running == false)
            {
                processingIndex++;
                processing = false;
                return false;
            }
        }
        else
        {
            // The gain list is read with the same index, so it needs at least as many entries as
            // the reduce list.
            if (actionResult.stealResourcesReduce.Count > processingIndex)
            {
                BoardModifier modifyReduce = actionResult.stealResourcesReduce[processingIndex];
                BoardModifier modifyGain = actionResult.stealResourcesGain[processingIndex];

                // Only the first positive reduce slot is clamped to what the target holds in that
                // slot, and that holding becomes the cap for the first positive gain slot. For
                // example, if the target holds 2 in slot 1 and the pair asks to take 5 and give 5,
                // both become 2. With no positive reduce slot, the cap stays 1000.
                int maxReduce = 1000;
                for (int i = 0; i < 3; i++)
                {
                    if (modifyReduce.gemModifiers[i] > 0)
                    {
                        maxReduce = actionResult.targetPlayer.resources[i];
                        modifyReduce.gemModifiers[i] = Mathf.Clamp(modifyReduce.gemModifiers[i], 0, maxReduce);
                        break;
                    }
                }

                for (int i = 0; i < 3; i++)
                {
                    if (modifyGain.gemModifiers[i] > 0)
                    {
                        modifyGain.gemModifiers[i] = Mathf.Clamp(modifyGain.gemModifiers[i], 0, maxReduce);
                        break;
                    }
                }

                controller.uiController.DisplayAction("STEAL", actionResult.sourcePlayer);
                actionResult.targetPlayer.ReduceResources(modifyReduce);
                actionResult.sourcePlayer.GainResources(modifyGain, false);

                // Merging after clamping keeps the totals equal to what was actually moved.
                totalResourceReduce.MergeModifier(modifyReduce);
                totalResourceGain.MergeModifier(modifyGain);

                controller.battleTimer.StartTimer(delay);
                processing = true;
            }
            else
            {
                status = BattleEventStatus.Completed;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example table log to be printed from the state log object
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.stealResourcesReduce.Count > 0 && actionResult.stealResourcesGain.Count > 0 && totalResourceGain != null && totalResourceReduce != null)
        {
            EventStateLog newLog = new EventStateLog();
            newLog.eventType = BattleEventType.StealResources.ToString();

            newLog.sourcePlayerIndex = controller.battleState.currentPlayer.playerIndex;
            newLog.targetPlayerIndex = controller.battleState.targetPlayer.playerIndex;

            newLog.resultPositiveSource = totalResourceGain.gemModifiers;
            newLog.resultNegativeTarget = totalResourceReduce.gemModifiers;

            return newLog;
        }
        return null;
    }
}
