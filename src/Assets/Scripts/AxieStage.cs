/*
 * AxieStage is the runtime stage asset holding the stage number, experience, shard reward and
 * resolved monsters, and the serializable classes are import shapes for it. AxieStageObj carries
 * its monster ids as one comma-separated string. Its ConvertToBase resolves each id against a
 * supplied list of Axie objects, keeping both order and repeats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AxieStage : UnityEngine.ScriptableObject {

    public string id;
    public int stageNo;
    public int totalExp;
    public int shardReward;
    public List<Axie> monsters;
}

[Serializable]
public class AxieStageListImport {
    public AxieStageObj[] data; 
}

[Serializable]
public class AxieStageBaseObjListWrapper {
    public AxieStageBaseObjList listStages;
}


[Serializable]
public class AxieStageBaseObjList {
    public AxieStageBaseObj[] items;
}

[Serializable]
public class AxieStageBaseObj  {

    public string id;
    public int stageNo;
    public int totalExp;
    public int shardReward;

    public AxieStageMonsterObjList StageMonsters;
}

[Serializable]
public class AxieStageMonsterObjList {
    public AxieStageMonsterObj[] items;
}

[Serializable]
public class AxieStageMonsterObj {
    public string monsterID;
}

[Serializable]
public class AxieStageObj {
    public int stageNo;
    public int totalExp;
    public int shardReward;
    public string monsters;

    public AxieStage ConvertToBase(List<Axie> monstersList) {
        AxieStage stage = ScriptableObject.CreateInstance<AxieStage>();
        stage.stageNo = stageNo;
        stage.totalExp = totalExp;
        stage.shardReward = shardReward;
        stage.monsters = new List<Axie>();

        // A null or empty string leaves the monster list empty. For "m1,M2,m1" against ids "M1"
        // and "m2", the stage gets three entries, with the first monster twice.
        if (monsters!= null && monsters.Length>0 ) {
            
            var monstersSplitted  = monsters.Split(",");

            foreach (var monster in monstersSplitted) {
                var retval = GetMonsterFromList(monstersList, monster);
                stage.monsters.Add(retval);
            }
        }
        return stage;
    }

    /// <summary>
    /// Matches ids without regard to case by upper-casing both sides. It returns the first match,
    /// or null when no id matches.
    /// </summary>
    public Axie GetMonsterFromList(List<Axie> monstersList, string monsterId) {
        Debug.Log(monsterId);
        foreach (var monster in monstersList) {
            if (monster.id.ToUpper().Equals(monsterId.ToUpper())) {
                Debug.Log("Found: " + monster.id);
                return monster;
            }
        }
        return null;
    }
}
