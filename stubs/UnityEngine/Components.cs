// Stands in for the Unity engine and its packages: the built-in components and assets that the scripts use, with no
// drawing, physics or sound. The audio source prints what it plays and stops.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Component
    {
    }

    public class Collider2D : Component
    {
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// This prints "play " and the object's name instead of sounding a clip, unlike Unity; the
        /// tests count these lines.
        /// </summary>
        public void Play() => Console.WriteLine("play " + name);
        public void Stop() => Console.WriteLine("stop " + name);
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tile : TileBase
    {
    }

    public class Tilemap : Component
    {
        protected readonly Dictionary<Vector3Int, TileBase> tiles = new();

        public Color color { get; set; } = Color.white;

        /// <summary>
        /// The smallest box round the cells set, its max exclusive.
        /// </summary>
        public BoundsInt cellBounds => tiles.Count == 0 ? new() : new(tiles.Keys.Min(p => p.x), tiles.Keys.Min(p => p.y), tiles.Keys.Max(p => p.x) + 1, tiles.Keys.Max(p => p.y) + 1);

        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
            }
            else
            {
                tiles[position] = tile;
            }
        }

        public void ClearAllTiles() => tiles.Clear();
    }
}

namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : Component
    {
        public int assetsPPU { get; set; } = 100;
        public int refResolutionX { get; set; } = 320;
        public int refResolutionY { get; set; } = 180;
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text { get; set; } = "";
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;

        public void SetText(string text) => this.text = text;
    }
}
