/*
 * Serializable data holders: a skill with its cooldown flag, and a wrapped, counted list of Axie
 * results.
 */
using System;

[Serializable]
public class AxieSkill
{
    public AxieSkillBase axieSkillBase;
    public bool onCooldown;
}

[Serializable]
public class AxieList
{
    public int total;
    public Axie[] results;
}

[Serializable]
public class AxieListWrapper
{
    public AxieList axies;
}
