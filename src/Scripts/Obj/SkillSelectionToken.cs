// One part's skill selection decoded by SkillSelectionCodec: the chosen skill (evo stage) and skill level.
public struct SkillSelectionToken
{
    public int skillIndex;
    public int levelIndex;
}
