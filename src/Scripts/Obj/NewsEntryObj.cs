/*
 * Serializable news entry with text, date, type, link and sequence, plus an array wrapper for
 * entry lists.
 */
using System;

[Serializable]
public class NewsEntryObj
{
    public string id;
    public string newsDesc;
    public string date;
    public string type;
    public string linkUrl;
    public int sequence;
}

[Serializable]
public class NewsEntryObjList
{
    public NewsEntryObj[] items;
}
