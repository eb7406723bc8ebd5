/*
 * Serializable response whose data reports counts obtained for each currency or point kind, plus
 * the obtained account items and profile icon ids. ExtractMorphPartResponseData inherits these
 * data fields.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GenericItemResponse
{
    public string resultCode;
    public string resultMessage;
    public GenericItemResponseData data;
}

[Serializable]
public class GenericItemResponseData
{
    public int shardObtained;
    public int gemObtained;
    public int energyObtained;
    public int seasonPointsObtained;
    public int valorObtained;
    public int exploreObtained;
    public int axpObtained;
    public int dojoPointsObtained;
    public int hunterPointsObtained;
    public List<AccountItemObj> obtainedItems;
    public List<string> profileIconsObtained;
}
