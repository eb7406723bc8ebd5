/// <summary>
/// Serializable part record that keeps class and part type as plain strings.
/// </summary>
[System.Serializable]
public class PartBaseData
{
    public string partId;
    public string partName;
    public string specialType;
    public string partClass;
    public string partType;
}
