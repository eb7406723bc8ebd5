/*
 * Runs an action's resource conversions one pair at a time. Each index of convertResourcesReduce
 * is paired with the same index of convertResourcesGain, clamped, applied to the source player and
 * followed by a timed pause. StartEvent only prepares the running totals; ProgressEvent alternates
 * between applying one pair and waiting for the battle timer. The totals of everything taken and
 * given are kept for the state log.
 */
using UnityEngine;

[System.Serializable]
public class ConvertResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;
    /// <summary>
    /// Index of the next conversion pair. processing is true while the pause after a pair is
    /// running.
    /// </summary>
    public int processingIndex;
    public bool processing;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;
    /// <summary>
    /// Running totals across all pairs. They stay null until StartEvent finds conversions, and the
    /// log check relies on that.
    /// </summary>
    private BoardModifier totalResourceReduce;
    private BoardModifier totalResourceGain;

    public ConvertResourcesEvent(BattleActionResult result)
    {
        this.actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        // Both lists need entries; if either one is empty, the event completes without any
        // conversion.
        if (actionResult.convertResourcesReduce.Count > 0 && actionResult.convertResourcesGain.Count > 0)
        {
            this.totalResourceReduce = new BoardModifier();
            this.totalResourceGain = new BoardModifier();
            this.processingIndex = 0;
            this.processing = false;
            this.status = BattleEventStatus.Progressing;
        }
        else
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        // Once a pair's timer stops, the index advances and the call returns. The next pair is
        // applied on a later call, so each pair takes at least two calls.
        if (this.processing)
        {
            if (!controller.battleTimer.running)
            {
                this.processingIndex++;
                this.processing = false;
                return false;
            }
        }
        else
        {
            // The gain list is read at the same index, so it needs at least as many entries as the
            // reduce list.
            if (actionResult.convertResourcesReduce.Count > this.processingIndex)
            { 
                BoardModifier reduceGem = actionResult.convertResourcesReduce[this.processingIndex];
                BoardModifier gainGem = actionResult.convertResourcesGain[this.processingIndex];

                // Calculate Resource Limit
                int resourceLimit = 1000;
                // Only the first of the three gem slots with a positive value is clamped to what
                // the source player holds in that slot. The limit stays 1000 when no slot is
                // positive.
                for (int i = 0; i < 3; i++)
                {
                    if (reduceGem.gemModifiers[i] > 0)
                    {
                        resourceLimit = actionResult.sourcePlayer.resources[i];
                        // These clamps write back into the action result's own modifiers, so the
                        // clamped values are what later readers and the log see.
                        reduceGem.gemModifiers[i] = Mathf.Clamp(reduceGem.gemModifiers[i], 0, resourceLimit);
                        break;
                    }
                }

                // The first positive gain slot is doubled and capped at twice the limit. Example:
                // reduce slot 1 asks for 5 while the player holds 3, so 3 is taken and the limit
                // is 3; a gain of 4 in slot 0 doubles to 8 and is capped at 6.
                for(int i = 0; i < 3; i++)
                {
                    if (gainGem.gemModifiers[i] > 0)
                    {
                        gainGem.gemModifiers[i] = Mathf.Clamp(gainGem.gemModifiers[i] * 2, 0, resourceLimit * 2);
                        break;
                    }
                }

                controller.uiController.DisplayAction("CONVERT", actionResult.sourcePlayer);
                actionResult.sourcePlayer.ReduceResources(reduceGem);
                actionResult.sourcePlayer.GainResources(gainGem, true);
                // The totals merge the clamped values, so the log matches what was applied.
                this.totalResourceReduce.MergeModifier(reduceGem);
                this.totalResourceGain.MergeModifier(gainGem);
                controller.battleTimer.StartTimer(this.delay);
                this.processing = true;
            }
            else
            {
                this.status = BattleEventStatus.Completed;
                return true;
            }

        }
        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        // Returns null when no conversion ran, including when StartEvent never created the totals.
        if(actionResult.convertResourcesReduce.Count > 0 && 
            actionResult.convertResourcesGain.Count > 0 && 
            this.totalResourceReduce != null && 
            this.totalResourceGain != null)
        { 
            return new EventStateLog
            {
                eventType = BattleEventType.ConvertResources.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultNegativeSource = this.totalResourceReduce.gemModifiers,
                resultPositiveSource = this.totalResourceGain.gemModifiers
            };
        }
        return null;
    }
}
