/*
 * Unity asset describing a part type: its ids, name, special type, class, part type and sprite.
 */
using System;
using UnityEngine;


[Serializable]
public class PartBase : ScriptableObject
{
    public string id;
    public string partId;
    public string partName;
    public string specialType;
    public AxieClass partClass;
    public PartType partType;
    public Sprite image;
}
