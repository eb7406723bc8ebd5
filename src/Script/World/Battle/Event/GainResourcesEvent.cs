/*
 * Gives an action's gainResources to the source player, shows GAIN and waits for the battle timer
 * before completing. The shouldMultiply flag is passed straight to GainResources;
 * BattleActionEvent relies on the default of true.
 */
using UnityEngine;

[System.Serializable]
public class GainResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    /// <summary>
    /// Defaults to true; the constructor argument overrides it.
    /// </summary>
    public bool shouldMultiply = true;

    public GainResourcesEvent(BattleActionResult result, bool shouldMultiply = true)
    {
        this.actionResult = result;
        this.shouldMultiply = shouldMultiply;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }


        // A null or empty gainResources completes the event at once, and no triggers are queued
        // for a gain in any case.
        if (actionResult.gainResources != null && actionResult.gainResources.HasValues())
        {
            controller.uiController.DisplayAction("GAIN", actionResult.sourcePlayer);
            actionResult.sourcePlayer.GainResources(actionResult.gainResources, this.shouldMultiply);
            controller.battleTimer.StartTimer(this.delay);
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

        if (!controller.battleTimer.running)
        {
            // Wait until the timer are done
            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        // Logged only when gains existed, as resultPositiveSource.
        if (actionResult.gainResources != null && actionResult.gainResources.HasValues())
        {
            return new EventStateLog
            {
                eventType = BattleEventType.GainResources.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultPositiveSource = actionResult.gainResources.gemModifiers
            };
        }
        return null;
    }
}
