/*
 * Serializable mode template with a name, type, description, factor and weight.
 */
using System;

[Serializable]
public class ModeBaseObj
{
    public string name;
    public string type;
    public string desc;
    public float factor;
    public int weight;
}
