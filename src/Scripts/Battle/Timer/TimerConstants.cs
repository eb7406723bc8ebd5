// Durations (seconds) the battle events wait on AxieBattleTimer; UpdateSpeed switches them for the fast (blitz) battle mode.
public static class TimerConstants
{
    const float SHORT_DURATION = 0.5f;
    const float MEDIUM_DURATION = 1f;
    const float FAST_MODE_FACTOR = 0.5f;

    // Read by the events' field initializers, so a change applies to the events created after it
    public static float SHORT_BATTLE_EVENT_DURATION = SHORT_DURATION;
    public static float MEDIUM_BATTLE_EVENT_DURATION = MEDIUM_DURATION;

    public static void UpdateSpeed(bool fastMode)
    {
        float factor = fastMode ? FAST_MODE_FACTOR : 1f;
        SHORT_BATTLE_EVENT_DURATION = SHORT_DURATION * factor;
        MEDIUM_BATTLE_EVENT_DURATION = MEDIUM_DURATION * factor;
    }
}
