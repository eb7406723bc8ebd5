/*
 * Serializable records of per-axie progress (level, exp, mastery, spirit grade), with per-part
 * records in an items-array wrapper, plus a gem type placed at an x/y position.
 */
using System;

[Serializable]
public class AxieExtDataObj
{
    public string id;
    public string axieId;
    public int level;
    public int exp;
    public int mastery;
    public int spiritGrade;
    public string axieExtDataAccountWalletId;

    public AxiePartExtDataObjList AxiePartExtData;

}

[Serializable]
public class AxieExtDataObjList
{
    public AxieExtDataObj[] items;
}

[Serializable]
public class AxiePartExtDataObj
{
    public string id;
    public string axieId;
    public string partId;
    public string morphPartId;
    public int level;
    public int exp;
    public string axiePartExtDataAccountWalletId;
    public string axieextdataID;
}

[Serializable]
public class AxiePartExtDataObjList
{
    public AxiePartExtDataObj[] items;
}

[Serializable]
public class AxieGemObject
{
    public AxieGemType gemType;
    public int xPos;
    public int yPos;

    public AxieGemObject(AxieGemType inGemtype, int inXPos, int inYPos)
    {
        gemType = inGemtype;
        xPos = inXPos;
        yPos = inYPos;
    }

    /// <summary>
    /// Builds bracketed, colon-separated text from the enum name and both coordinates; for example,
    /// a gem of type T at x 3, y 5 gives "[T:3:5]".
    /// </summary>
    public string StringValue()
    {
        return "[" + gemType.ToString() + ":" + xPos.ToString() + ":" + yPos.ToString() + "]";
    }
}
