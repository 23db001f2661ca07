/// <summary>
/// Holds the ItemType for one grid cell in MapManager's tables.
/// </summary>
[System.Serializable]
public class ItemData
{
    public ItemType type;
}
