/*
 * Expands one trigger action result into the full chain of resource, shield, heal, lifesteal,
 * damage and shield-break events, all sharing that same result object, and completes in a single
 * call.
 */
#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: trigger skill action by enqueueing event in order
/// </summary>

[System.Serializable]
public class TriggerActionEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public PlayerState sourcePlayerState;
    public PlayerState targetPlayerState;

    public TriggerActionEvent(BattleActionResult result, PlayerState sourcePlayer, PlayerState targetPlayer)
    {
        actionResult = result;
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

        // The source and target are written onto the shared result here, so every queued event
        // reads these players. Events such as ShieldEvent complete at once when their field in the
        // result is zero.
        actionResult.sourcePlayer = sourcePlayerState;
        actionResult.targetPlayer = targetPlayerState;

        // All nine events are queued in this sequence on every call, whether or not the result
        // carries a value for them.
        BattleEventHelper.EnqueueImmediateEvent(new DestroyResourcesEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new StealResourcesEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new ConvertResourcesEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new GainResourcesEvent(actionResult, true));
        BattleEventHelper.EnqueueImmediateEvent(new ShieldEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new HealEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new StealHealthEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new DamageEvent(actionResult));
        BattleEventHelper.EnqueueImmediateEvent(new BreakShieldEvent(actionResult));

        status = BattleEventStatus.Completed;
        return true;
    }
}
