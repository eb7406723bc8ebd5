using UnityEngine;
using UnityEngine.Networking;

public class ListAxieBasesRequest
{
    private static string QUERY_JSON = "{\"query\": \"query MyQuery {listAxieBases (limit: 1000) {items {id axieClass baseHealth baseSpeed baseSkill baseMorale baseAffinity addHealth addSpeed addSkill addMorale partBases { items { id partId partName partType skillBases {items {id level moonReq starReq sunReq activeSkillEffectBases {items {id activeEffectType factor}} passiveSkillEffectBases {items {id passiveEffectType factor}} triggerSkillEffectBases {items {id triggerEventType triggerEffectType factor}}}}}}}}}\"}";

    // dictionary does not allow null, so we need to convert it to query string like this
    public string GenerateQueryJson()
    {
        return QUERY_JSON;
    }
}
