/*
 * A Tile asset that carries a serialized GameTileType and maps it to the matching ItemType.
 * MapManager reads that mapping when it turns tilemap cells into item data.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "GameTile", menuName = "Create GameTile")]
public class GameTile : Tile
{
    [SerializeField] protected GameTileType type;
    public GameTileType Type => type;

    /// <summary>
    /// Each listed tile type maps to the ItemType of the same name, so walls, crates, the three
    /// masks and the four events keep their identity in the item tables.
    /// </summary>
    public ItemType ToItemType
    {
        get
        {
            if(type == GameTileType.None)
            {
                return ItemType.None;
            }
            else if(type == GameTileType.Wall)
            {
                return ItemType.Wall;
            }
            else if(type == GameTileType.Crate)
            {
                return ItemType.Crate;
            }
            else if(type == GameTileType.MaskW)
            {
                return ItemType.MaskW;
            }
            else if(type == GameTileType.MaskB)
            {
                return ItemType.MaskB;
            }
            else if(type == GameTileType.MaskY)
            {
                return ItemType.MaskY;
            }
            else if(type == GameTileType.Event1)
            {
                return ItemType.Event1;
            }
            else if(type == GameTileType.Event2)
            {
                return ItemType.Event2;
            }
            else if(type == GameTileType.Event3)
            {
                return ItemType.Event3;
            }
            else if(type == GameTileType.Event4)
            {
                return ItemType.Event4;
            }

            // Reached by any GameTileType outside the listed cases, so such tiles are stored as
            // None and never count as walls.
            return ItemType.None;
        }
    }
}
