/// <summary>
/// Decides in battle whether a part's trigger skill effect fires for a trigger event.
/// </summary>
public static class TriggerEvaluateHelper
{
    /// <summary>
    /// A trigger effect fires on the event it listens to; effects without an event or without an effect never fire.
    /// </summary>
    public static bool EvaluateTrigger(TriggerEventType triggerEventType, TriggerSkillEffectBase triggerEffect)
    {
        if (triggerEffect == null || triggerEventType == TriggerEventType.None)
        {
            return false;
        }

        return triggerEffect.triggerEventType == triggerEventType &&
               triggerEffect.triggerEffectType != ActiveSkillEffectType.None;
    }
}
