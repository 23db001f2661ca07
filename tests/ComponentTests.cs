/*
 * Builds MaskBoard and StateTrigger objects by hand, with no level. A MaskBoard's private fields
 * are filled by name through LevelScene.Set, and one Engine.RunFrame then runs its Awake. The
 * trigger gets its contact messages through SendMessage, so no frame runs for it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The components that no level holds, on objects made as the engine makes them: fields set by name, then a frame.
/// </summary>
public class ComponentTests
{
    [Fact]
    public void MaskBoardClampsCentresAndReusesItsTiles()
    {
        var prefab = new GameObject("MaskTile").AddComponent<SpriteRenderer>();
        var board = new GameObject("MaskBoard");
        // The cell is off the grid on both axes. The range asserts below place the 3 by 2 board on
        // x 4 to 6 and y 4 to 5.
        board.transform.localPosition = new(5.2f, 4.9f, 0.0f);
        var maskBoard = board.AddComponent<MaskBoard>();
        var sprites = new List<Sprite> { new() { name = "White" }, new() { name = "Black" }, new() { name = "Yellow" } };
        LevelScene.Set(maskBoard, "maskSprites", sprites);
        LevelScene.Set(maskBoard, "maskTilePrefab", prefab);
        LevelScene.Set(maskBoard, "maskType", MaskType.Black);
        LevelScene.Set(maskBoard, "defaultSize", new Vector2Int(3, 2));
        // The new component wakes only when this frame runs. Everything asserted below comes from
        // what Awake made out of the fields set above.
        Engine.RunFrame();

        var pool = board.transform.GetChild(0);
        var masks = board.transform.GetChild(1);
        Assert.Equal(ItemType.MaskB, maskBoard.ToItemType);
        Assert.Equal(new Vector2Int(-1, -1), maskBoard.OffsetPos);
        Assert.Equal(6, masks.childCount);
        Assert.Equal(sprites[1], masks.GetChild(5).GetComponent<SpriteRenderer>().sprite);
        // The last of the six tiles is expected at (1, 0): the far cell (2, 1) of the board plus
        // the offset (-1, -1).
        Assert.Equal(new Vector3(1.0f, 0.0f, 0.0f), masks.GetChild(5).localPosition);
        Assert.True(maskBoard.IsInRange(new(4, 4)) && maskBoard.IsInRange(new(6, 5)));
        Assert.False(maskBoard.IsInRange(new(7, 5)) || maskBoard.IsInRange(new(5, 6)));

        // Shrinking to 2 by 1 keeps two tiles and parks the other four, inactive, under the pool.
        // Growing back takes all four again and leaves the pool empty.
        maskBoard.SetSize(2, 1);
        Assert.Equal((2, 4), (masks.childCount, pool.childCount));
        Assert.False(pool.GetChild(0).gameObject.activeSelf);
        maskBoard.SetSize(3, 2);
        Assert.Equal((6, 0), (masks.childCount, pool.childCount));

        // For out-of-range sizes, the asserts expect the width capped at 10 and a negative height
        // raised to 0. The offset -5 is half of that width.
        maskBoard.SetSize(20, -3);
        Assert.Equal(new Vector2Int(10, 0), maskBoard.CurSize);
        Assert.Equal(new Vector2Int(-5, 0), maskBoard.OffsetPos);
    }

    [Fact]
    public void StateTriggerSeesAWallWhileOneIsInside()
    {
        var trigger = new GameObject("Trigger");
        trigger.AddComponent<Collider2D>();
        var stateTrigger = trigger.AddComponent<StateTrigger>();
        var wall = new GameObject("Wall") { tag = "Wall" }.AddComponent<Collider2D>();
        var other = new GameObject("Other").AddComponent<Collider2D>();

        // SendMessage calls the handler at once, with no frame, and only colliders tagged Wall
        // count.
        trigger.SendMessage("OnTriggerEnter2D", other);
        Assert.False(stateTrigger.IsTriggeredWall);
        trigger.SendMessage("OnTriggerEnter2D", wall);
        Assert.True(stateTrigger.IsTriggeredWall);
        trigger.SendMessage("OnTriggerExit2D", other);
        Assert.True(stateTrigger.IsTriggeredWall);
        // A second wall leaving while the first is still inside must not clear the state, so the
        // trigger has to count walls rather than keep one flag.
        var secondWall = new GameObject("Wall") { tag = "Wall" }.AddComponent<Collider2D>();
        trigger.SendMessage("OnTriggerEnter2D", secondWall);
        trigger.SendMessage("OnTriggerExit2D", secondWall);
        Assert.True(stateTrigger.IsTriggeredWall);
        trigger.SendMessage("OnTriggerExit2D", wall);
        Assert.False(stateTrigger.IsTriggeredWall);
    }
}
