/*
 * Scans every axie of the source player for skill trigger effects that match the trigger type,
 * puts each firing skill on cooldown and builds one combined action result per axie. If anything
 * fired, StartEvent shows the label and starts a short timer. ProgressEvent waits for the timer to
 * stop, then queues one TriggerActionEvent per result with the same source and target players. If
 * nothing fired, the event completes at once.
 */
#pragma warning disable 0649
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// BattleEvent: fire the trigger skill effects matching the trigger type
/// </summary>

[System.Serializable]
public class TriggerEvent : BattleEvent
{
    public TriggerEventType triggerEventType;

    public PlayerState sourcePlayerState;
    public PlayerState targetPlayerState;

    /// <summary>
    /// Filled by StartEvent and read by ProgressEvent, so ProgressEvent relies on StartEvent having
    /// run first.
    /// </summary>
    public List<BattleActionResult> triggerActionResults;
    public float delay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public TriggerEvent(TriggerEventType eventType, PlayerState sourcePlayer, PlayerState targetPlayer)
    {
        triggerEventType = eventType;

        sourcePlayerState = sourcePlayer;
        targetPlayerState = targetPlayer;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            // End the event, game was ended
            status = BattleEventStatus.Completed;
            return true;
        }

        bool shouldTrigger = false;
        triggerActionResults = new List<BattleActionResult>();

        foreach (AxieState axieState in sourcePlayerState.axies)
        {
            List<TriggerSkillEffectBase> triggeredEffect = new List<TriggerSkillEffectBase>();
            foreach (Part axiePart in axieState.axie.parts)
            {
                // Skills already on cooldown are skipped, so a skill fires at most once until its
                // onCooldown flag is reset.
                if (axiePart.axieSkill.onCooldown == false)
                {
                    // The skill base used depends on whether the axie is a monster.
                    foreach (var triggerEffect in axiePart.GetAxieSkillBase(axieState.axie.isMonster).triggerEffects)
                    {
                        if (TriggerEvaluateHelper.EvaluateTrigger(triggerEventType, triggerEffect))
                        {
                            // Cooldown is set inside the effect loop, so any further matching
                            // effects of the same skill are still collected in this pass.
                            axiePart.axieSkill.onCooldown = true;
                            // The attack animation only plays when the axie has a mixer
                            // controller; the effect counts either way.
                            if (axieState.hasAxie && axieState.mixerController != null)
                            {
                                axieState.mixerController.PlayAttack();
                            }
                            triggeredEffect.Add(triggerEffect);
                        }
                    }
                }
            }
            if (triggeredEffect.Count > 0)
            {
                // All effects gathered for this axie are combined into a single result using the
                // battle's current damage modifier.
                BattleActionResult actionResult = axieState.CalculateTriggerEventResult(triggeredEffect, sourcePlayerState, targetPlayerState, controller.battleState.damageModifier);
                triggerActionResults.Add(actionResult);
                shouldTrigger = true;
            }
        }

        if (shouldTrigger)
        {
            controller.uiController.DisplayAction("TRIGGER", sourcePlayerState);
            controller.battleTimer.StartTimer(delay);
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

        if (controller.battleTimer.running == false)
        {

            foreach (BattleActionResult battleActionResult in triggerActionResults)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerActionEvent(battleActionResult, sourcePlayerState, targetPlayerState));
            }

            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }
}
