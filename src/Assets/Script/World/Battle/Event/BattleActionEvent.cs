/*
 * Expands one action result into a fixed chain of effect events that all share the same
 * BattleActionResult object, ending with BattleActionEndEvent. Each effect event checks its own
 * part of the result and completes at once when it has nothing to do.
 */
using UnityEngine;

[System.Serializable]
public class BattleActionEvent : BattleEvent
{

    public BattleActionResult actionResult;

    public BattleActionEvent(BattleActionResult result)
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
        // Source and target are taken from the battle state when this event starts, so every
        // queued effect acts on the players current at that moment.
        actionResult.sourcePlayer = controller.battleState.currentPlayer;
        actionResult.targetPlayer = controller.battleState.targetPlayer;

        // Queued in this order: shield break, damage, health steal, heal, shield, gain, convert,
        // steal, destroy, gem break, then the end event.
        BattleEventHelper.EnqueueEvent(new BreakShieldEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new DamageEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new StealHealthEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new HealEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new ShieldEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new GainResourcesEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new ConvertResourcesEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new StealResourcesEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new DestroyResourcesEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new BreakBoardGemsEvent(actionResult));
        BattleEventHelper.EnqueueEvent(new BattleActionEndEvent(actionResult));

        this.status = BattleEventStatus.Completed;
        return true;
    }
}
