/*
 * Counts scout sessions and decides whether an axie is free to scout by scanning the session list
 * and comparing ids ordinally. IsAxieIdleForScouting relies on SessionUsesKnownAxie to decide
 * which sessions can mark an axie busy.
 */
using System;
using System.Collections.Generic;

public static class LandExploreSessionUtility
{
    /// <summary>
    /// Null entries are skipped, so a list of [s1, null, s2] gives 2.
    /// </summary>
    public static int CountActiveSessions(List<ScoutSessionObj> sessionList)
    {
        if (sessionList == null)
        {
            return 0;
        }

        int count = 0;
        foreach (ScoutSessionObj session in sessionList)
        {
            if (session != null)
            {
                count++;
            }
        }

        return count;
    }

    public static bool IsAxieIdleForScouting(string axieId, List<ScoutSessionObj> sessionList, List<Axie> knownAxies)
    {
        if (string.IsNullOrEmpty(axieId))
        {
            return false;
        }

        if (sessionList == null)
        {
            return true;
        }

        foreach (ScoutSessionObj session in sessionList)
        {
            // A session whose scout is not in knownAxies cannot make the axie busy, so it is
            // ignored here.
            if (!SessionUsesKnownAxie(session, knownAxies))
            {
                continue;
            }

            if (string.Equals(session.scoutAxieId, axieId, StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }

    public static bool SessionUsesKnownAxie(ScoutSessionObj session, List<Axie> knownAxies)
    {
        if (session == null || string.IsNullOrEmpty(session.scoutAxieId))
        {
            return false;
        }

        // With no known list, any session with a scout id passes.
        if (knownAxies == null)
        {
            return true;
        }

        foreach (Axie axie in knownAxies)
        {
            if (axie != null && string.Equals(axie.id, session.scoutAxieId, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }
}
