/*
 * Builds lookup tables from the scene tilemaps at Awake and answers grid queries with them.
 * InitTiles reads every GameTile in the tile tilemaps into a by-position table and a by-type
 * table. InitMasks does the same for the mask tilemaps, and it must run second because it checks
 * the tile table to draw reveal tiles over walls that a mask covers. The queries compare the
 * stored type at one cell, and RemoveTile deletes a cell's entry from both tile tables and clears
 * that cell on every tile tilemap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class MapManager : MonoSingleton<MapManager>
{
    //================tiles==================
    [SerializeField] protected List<Tilemap> tileTilemaps; // For support and block.

    protected Dictionary<Vector2Int, ItemData> tilesByPosDict = new();
    /// <summary>
    /// Groups the same ItemData instances by type. ItemData has no equality override, so the
    /// HashSet compares references and two cells of one type stay separate entries.
    /// </summary>
    protected Dictionary<ItemType, HashSet<ItemData>> tilesByTypeDict = new();

    //================masks==================
    [SerializeField] protected List<Tilemap> maskTilemaps;

    [SerializeField] protected Tilemap revealWallTilemap;
    [SerializeField] protected Tile revealWallTile;

    protected Dictionary<Vector2Int, ItemData> masksByPosDict = new();
    protected Dictionary<ItemType, HashSet<ItemData>> masksByTypeDict = new();

    protected override void Awake()
    {
        base.Awake();

        InitTiles();
        InitMasks();
    }


    //these two methods convert tiles info to program readable info
    //the methods should be execute once when initialize the map
    protected void InitTiles()
    {
        tilesByPosDict.Clear();
        tilesByTypeDict.Clear();

        //initialize all tiles regarding support and block
        foreach(var item in tileTilemaps)
        {
            // cellBounds spans every allocated cell, and xMax and yMax are exclusive. Empty cells
            // inside the bounds are skipped by the null test below.
            var bounds = item.cellBounds;
            for(int i = bounds.xMin; i < bounds.xMax; i++)
            {
                for(int j = bounds.yMin; j < bounds.yMax; j++)
                {
                    Vector2Int pos = new(i, j);
                    TileBase tileBase = item.GetTile((Vector3Int)pos);
                    if(tileBase)
                    {
                        // Tiles that are not GameTile are ignored, so they never block or support.
                        if(tileBase is GameTile tile)
                        {
                            var itemType = tile.ToItemType;
                            ItemData itemData = new() { type = itemType };

                            // The first tilemap in list order to have a GameTile at a cell keeps
                            // the cell. Later tilemaps only log a warning for it.
                            if(!tilesByPosDict.ContainsKey(pos))
                            {
                                tilesByPosDict.Add(pos, itemData);
                            }
                            else
                            {
                                Debug.LogWarning("Duplicate pos " + pos);
                            }

                            if(!tilesByTypeDict.ContainsKey(itemType))
                            {
                                tilesByTypeDict.Add(itemType, new HashSet<ItemData>());
                            }

                            tilesByTypeDict[itemType].Add(itemData);

                            continue;
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns true only when the cell has an entry whose type equals the one asked for. A cell
    /// with no GameTile returns false.
    /// </summary>
    public bool AnyTileAt(ItemType type, Vector2Int pos)
    {
        if(!tilesByPosDict.TryGetValue(pos, out var target))
            return false;

        return target.type == type;
    }

    /// <summary>
    /// Only wall cells support standing, so a crate or empty cell returns false.
    /// </summary>
    public bool CanSupportStand(Vector2Int pos)
    {
        if(AnyTileAt(ItemType.Wall, pos))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks only at the neighbour cell pos + dir. For example, pos (2,3) with dir (1,0) tests
    /// (3,3), and any non-wall cell there, empty or crate, returns true.
    /// </summary>
    public bool CanMoveOrPush(Vector2Int pos, Vector2Int dir, int deep = 0)
    {
        if(AnyTileAt(ItemType.Wall, pos + dir))
        {
            return false;
        }

        return true;
    }

    protected void InitMasks()
    {
        // Clears earlier reveal tiles and shows the reveal tilemap, so a rerun starts from the
        // current masks alone.
        revealWallTilemap.ClearAllTiles();
        revealWallTilemap.gameObject.SetActive(true);

        masksByPosDict.Clear();
        masksByTypeDict.Clear();

        foreach(var item in maskTilemaps)
        {
            item.color = Color.white;

            var bounds = item.cellBounds;
            for(int i = bounds.xMin; i < bounds.xMax; i++)
            {
                for(int j = bounds.yMin; j < bounds.yMax; j++)
                {
                    Vector2Int pos = new(i, j);
                    TileBase tileBase = item.GetTile((Vector3Int)pos);
                    if(tileBase)
                    {
                        if(tileBase is GameTile tile)
                        {
                            var itemType = tile.ToItemType;
                            ItemData itemData = new() { type = itemType };

                            if(!masksByPosDict.ContainsKey(pos))
                            {
                                masksByPosDict.Add(pos, itemData);
                            }
                            else
                            {
                                Debug.LogWarning("Duplicate pos " + pos);
                            }

                            if(!masksByTypeDict.ContainsKey(itemType))
                            {
                                masksByTypeDict.Add(itemType, new HashSet<ItemData>());
                            }

                            masksByTypeDict[itemType].Add(itemData);


                            // Depends on InitTiles having filled tilesByPosDict already. A mask
                            // cell that lies over a wall gets a reveal tile at the same cell.
                            if(tilesByPosDict.TryGetValue(pos, out var tileData) && tileData.type == ItemType.Wall)
                            {
                                revealWallTilemap.SetTile((Vector3Int)pos, revealWallTile);
                            }

                            continue;
                        }
                    }
                }
            }
        }
    }

    public bool AnyMaskAt(ItemType type, Vector2Int pos)
    {
        if(!masksByPosDict.TryGetValue(pos, out var target))
            return false;

        return target.type == type;
    }

    /// <summary>
    /// Does nothing unless the cell holds the given type. For example, RemoveTile(Crate, p) leaves
    /// a wall at p untouched.
    /// </summary>
    public void RemoveTile(ItemType type, Vector2Int pos)
    {
        if(tilesByPosDict.TryGetValue(pos, out var target) && target.type == type)
        {
            tilesByPosDict.Remove(pos);

            if(tilesByTypeDict.TryGetValue(type, out var itemSet))
            {
                itemSet.Remove(target);
            }

            // The table does not record which tilemap the tile came from, so the cell is cleared
            // on all of them.
            foreach(var item in tileTilemaps)
            {
                item.SetTile((Vector3Int)pos, null);
            }
        }
    }
}
