/*
 * Serializable wrapper holding an array of part records under one items field.
 */
using System;

[Serializable]
public class PartBaseObjList
{
    public PartBaseObj[] items;
}
