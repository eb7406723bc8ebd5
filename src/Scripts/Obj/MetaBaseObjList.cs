/*
 * Serializable wrapper holding an array of meta templates under one items field.
 */
using System;

[Serializable]
public class MetaBaseObjList
{
    public MetaBaseObj[] items;
}
