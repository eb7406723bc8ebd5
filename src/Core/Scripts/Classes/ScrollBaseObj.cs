/*
 * Serializable scroll record tied to a part id with a rate, plus a wrapper array for lists.
 */
using System;
using UnityEngine;

[Serializable]
public class ScrollBaseObj
{
    public string id;
    public string name;
    public string partId;
    public int rate;
}

[Serializable]
public class ScrollBaseObjList
{
    public ScrollBaseObj[] items;
}
