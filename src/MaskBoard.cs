/*
 * Lays out a rectangular board of mask sprites around a whole-number grid position and tests grid
 * cells against it. Awake creates the pool and mask containers as children, snaps the local
 * position to whole numbers, then builds the default size. SetSize returns every active sprite to
 * a stack pool and lays out width by height sprites around the logic position. IsInRange then
 * tests cells against that same rectangle using logicPos, offsetPos and curSize.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaskBoard : MonoBehaviour
{
    [SerializeField] protected List<Sprite> maskSprites;
    [SerializeField] protected SpriteRenderer maskTilePrefab;
    [SerializeField] protected MaskType maskType;

    protected Vector2Int logicPos = Vector2Int.zero;

    /// <summary>
    /// Inactive sprites wait under poolContainerTf for reuse, while usedMaskTiles holds the ones
    /// currently laid out.
    /// </summary>
    protected Stack<SpriteRenderer> maskTilePool = new();
    protected List<SpriteRenderer> usedMaskTiles = new();

    [SerializeField] protected Vector2Int defaultSize = Vector2Int.one;

    protected Vector2Int curSize = Vector2Int.zero;
    protected Vector2Int offsetPos = Vector2Int.zero;

    protected Transform poolContainerTf;
    protected Transform maskContainerTf;

    public Vector2Int LogicPos => logicPos;

    //calculate the int position and correct the actual position
    protected void InitLogicPos()
    {
        // Rounding both axes and writing them back keeps the shown position on the grid cell. For
        // example, local (2.4, -0.6) becomes (2, -1).
        Vector3 curLocalPos = transform.localPosition;
        logicPos = new(Mathf.RoundToInt(curLocalPos.x), Mathf.RoundToInt(curLocalPos.y));
        curLocalPos.x = logicPos.x;
        curLocalPos.y = logicPos.y;
        transform.localPosition = curLocalPos;
    }

    public MaskType MaskType => maskType;
    /// <summary>
    /// White, Black and Yellow map to MaskW, MaskB and MaskY, the same mask ItemTypes that GameTile
    /// produces. Any other MaskType gives None.
    /// </summary>
    public ItemType ToItemType
    {
        get
        {
            if(maskType == MaskType.White)
            {
                return ItemType.MaskW;
            }
            else if(maskType == MaskType.Black)
            {
                return ItemType.MaskB;
            }
            else if(maskType == MaskType.Yellow)
            {
                return ItemType.MaskY;
            }

            return ItemType.None;
        }
    }

    public Vector2Int CurSize => curSize;
    public Vector2Int OffsetPos => offsetPos;

    protected void Awake()
    {
        // The containers must exist before SetSize runs, because SetSize reparents sprites under
        // them.
        poolContainerTf = new GameObject("PoolContainer").transform;
        poolContainerTf.SetParent(transform, false);
        maskContainerTf = new GameObject("MaskContainer").transform;
        maskContainerTf.SetParent(transform, false);

        InitLogicPos();
        SetSize(defaultSize.x, defaultSize.y);
    }

    public void SetSize(int width, int height)
    {
        // Clamps both sides to 0..10. A size of 0 leaves no sprites and makes IsInRange false
        // everywhere.
        width = Mathf.Clamp(width, 0, 10);
        height = Mathf.Clamp(height, 0, 10);

        // width / 2 is already integer division. Width 3 gives offset -1 and columns -1..1, while
        // width 4 gives -2 and columns -2..1.
        offsetPos = new(-Mathf.FloorToInt(width / 2), -Mathf.FloorToInt(height / 2));

        foreach(var item in usedMaskTiles)
        {
            item.gameObject.SetActive(false);
            item.transform.SetParent(poolContainerTf, false);

            maskTilePool.Push(item);
        }
        usedMaskTiles.Clear();

        for(int i = 0; i < width; i++)
        {
            for(int j = 0; j < height; j++)
            {
                // Reuses a pooled sprite when one exists and otherwise instantiates the prefab.
                SpriteRenderer newMaskTile = (maskTilePool.Count > 0) ? maskTilePool.Pop() : GameObject.Instantiate(maskTilePrefab);
                {
                    // Uses sprite index 0 for White, 1 for Black and 2 for any other type, so
                    // maskSprites needs enough entries for the chosen type.
                    newMaskTile.sprite = maskSprites[((maskType == MaskType.White) ? 0 : ((maskType == MaskType.Black) ? 1 : 2))];
                    newMaskTile.transform.SetParent(maskContainerTf, false);
                    newMaskTile.transform.localPosition = new Vector3Int(i + offsetPos.x, j + offsetPos.y, 0);
                    newMaskTile.gameObject.SetActive(true);
                    usedMaskTiles.Add(newMaskTile);
                }
            }
        }

        curSize = new(width, height);
    }

    public bool IsInRange(Vector2Int pos)
    {
        // Converts pos to a column and row counted from the board's lower-left cell. For example,
        // logicPos (5,5) with a 3x3 size gives offset (-1,-1), so cells 4..6 on each axis are
        // inside and (7,5) is not.
        int toX = pos.x - (logicPos.x + offsetPos.x);
        int toY = pos.y - (logicPos.y + offsetPos.y);

        return 0 <= toX && toX < curSize.x && 0 <= toY && toY < curSize.y;
    }
}
