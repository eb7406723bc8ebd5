/*
 * Serializable wrapper holding an array of trait templates under one items field.
 */
using System;

[Serializable]
public class MetaTraitBaseObjList
{
    public MetaTraitBaseObj[] items;
}
