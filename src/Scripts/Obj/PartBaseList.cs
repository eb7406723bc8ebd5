/*
 * Serializable wrapper holding part records under a data field.
 */
using System;

[Serializable]
public class PartBaseList
{
    public PartBaseData[] data;
}
