using UnityEngine;
using UnityEngine.Networking;

public class ListStagesRequest
{
    private static string QUERY_JSON = "{\"query\": \"query MyQuery {listStages (limit: 1000) { items { id stageNo totalExp shardReward StageMonsters { items { monsterID }}}}}\"}";

    // dictionary does not allow null, so we need to convert it to query string like this
    public string GenerateQueryJson()
    {
        return QUERY_JSON;
    }
}
