/*
 * Shared enums and grid helpers for player movement: a no-overshoot approach step used for all
 * animation, curve sampling, and conversions between PlayerShape, unit directions and angles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Values start at 1; PlayerMovement subtracts 1 from them to index sprites.
/// </summary>
public enum PlayerShape : int
{
    Up = 1,
    Left = 2,
    Down = 3,
    Right = 4
}

public enum GameTileType : int
{
    None = 0,
    Wall = 1,
    Crate = 2,
    Float = 3,
    MaskW = 4,
    MaskB = 5,
    MaskY = 6,
    Event1 = 7,
    Event2 = 8,
    Event3 = 9,
    Event4 = 10,
}

public enum MaskType : int
{
    White = 0,
    Black = 1,
    Yellow = 2
}

/// <summary>
/// Mirrors GameTileType value for value, so casting between the two keeps the meaning.
/// </summary>
public enum ItemType: int
{
    None = (int)GameTileType.None,
    Wall = (int)GameTileType.Wall,
    Crate = (int)GameTileType.Crate,
    Float = (int)GameTileType.Float,
    MaskW = (int)GameTileType.MaskW,
    MaskB = (int)GameTileType.MaskB,
    MaskY = (int)GameTileType.MaskY,
    Event1 = (int)GameTileType.Event1,
    Event2 = (int)GameTileType.Event2,
    Event3 = (int)GameTileType.Event3,
    Event4 = (int)GameTileType.Event4,
}

public static class Utils
{
    public static float CurveValue(AnimationCurve curve, float time, float scale = 1.0f)
    {
        var t = curve.Evaluate(time);
        return t * scale;
    }

    /// <summary>
    /// Steps fromValue toward toValue by move without passing it and reports arrival. For example,
    /// 2.7 toward 3 with move 0.5 returns 3 with arrived true, while 2.0 returns 2.5.
    /// </summary>
    public static float ValueApproach(float fromValue, float toValue, float move, out bool arrived)
    {
        if (fromValue < toValue)
        {
            if (fromValue + move < toValue)
            {
                fromValue += move;
            }
            else
            {
                fromValue = toValue;
            }
        }
        else if (fromValue > toValue)
        {
            if (fromValue - move > toValue)
            {
                fromValue -= move;
            }
            else
            {
                fromValue = toValue;
            }
        }

        arrived = (fromValue == toValue);
        return fromValue;
    }

    public static IEnumerable<MaskType> EachMaskType()
    {
        yield return MaskType.White;
        yield return MaskType.Black;
        yield return MaskType.Yellow;
    }

    /// <summary>
    /// Any other value yields zero.
    /// </summary>
    public static Vector2Int PlayerShape2Dir(PlayerShape shape)
    {
        if (shape == PlayerShape.Up)
        {
            return Vector2Int.up;
        }
        else if (shape == PlayerShape.Left)
        {
            return Vector2Int.left;
        }
        else if (shape == PlayerShape.Down)
        {
            return Vector2Int.down;
        }
        else if (shape == PlayerShape.Right)
        {
            return Vector2Int.right;
        }
        else
        {
            return Vector2Int.zero;
        }
    }

    /// <summary>
    /// Inverse of PlayerShape2Dir; a non-unit direction logs a warning and falls back to Up.
    /// </summary>
    public static PlayerShape PlayerDir2Shape(Vector2Int dir)
    {
        if (dir == Vector2Int.up)
        {
            return PlayerShape.Up;
        }
        else if (dir == Vector2Int.left)
        {
            return PlayerShape.Left;
        }
        else if (dir == Vector2Int.down)
        {
            return PlayerShape.Down;
        }
        else if (dir == Vector2Int.right)
        {
            return PlayerShape.Right;
        }
        else
        {
            Debug.LogWarning("Invalid dir " + dir);
            return PlayerShape.Up;
        }
    }

    /// <summary>
    /// Degrees counter-clockwise from +x, as used for Z rotation; unknown directions log a warning
    /// and give 0.
    /// </summary>
    public static int Dir2Angle(Vector2Int dir)
    {
        if (dir == Vector2Int.up)
        {
            return 90;
        }
        else if (dir == Vector2Int.left)
        {
            return 180;
        }
        else if (dir == Vector2Int.down)
        {
            return 270;
        }
        else if (dir == Vector2Int.right)
        {
            return 0;
        }
        else
        {
            Debug.LogWarning("Invalid dir " + dir);
            return 0;
        }
    }
}
