/*
 * Builds and drives a scene for the host. Load registers Build under the scene name, asks for that
 * scene and runs one frame. That frame first loads the requested scene and then calls Awake on
 * each new active component, so the level exists and is awake when Load returns. Build reads the
 * rows into two tilemaps and wires the map, audio, player, score, credits and camera through Set,
 * which writes fields by reflection and so has to run before that Awake. Play and Describe then
 * step the loop and report on it through the static properties that Build fills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;

/// <summary>
/// Does the engine's part for the example: builds the scene from a text level, with blank placeholder art, setting the
/// serialized fields by name before Awake, and runs its frames. One character a cell, the last row is y = 0:
/// '#' wall, 'W' / 'B' a white / black mask, 'w' / 'b' the same mask over a wall, '1' to '4' Event1 to Event4,
/// 'P' the player's first cell, '.' empty.
/// </summary>
public static class LevelScene
{
    /// <summary>
    /// Filled by Build at each load and replaced at the next one; null until the first Load.
    /// </summary>
    public static PlayerMovement Player { get; private set; }
    public static CameraFollow CameraFollow { get; private set; }
    public static TextMeshPro ScoreText { get; private set; }
    public static List<SpriteRenderer> Credits { get; private set; }

    public static void Load(string sceneName, string[] rows)
    {
        SceneManager.RegisterScene(sceneName, () => Build(rows));
        SceneManager.LoadScene(sceneName);
        Engine.RunFrame();
    }

    /// <summary>
    /// Holds the keys for one frame, then runs one second of frames with no key held.
    /// </summary>
    public static void Play(IEnumerable<KeyCode> keys)
    {
        // Input copies these keys at the start of the next RunFrame, so they are held for exactly
        // that frame and count as pressed down there unless the frame before held them too.
        Input.SetHeldKeys(keys);
        Engine.RunFrame();
        Input.SetHeldKeys(Array.Empty<KeyCode>());
        // With fixedDeltaTime at 1/64 this is 64 frames, so one Play advances Time.time by 65/64
        // of a second.
        for (int i = Mathf.RoundToInt(1.0f / Time.fixedDeltaTime); i > 0; i--)
        {
            Engine.RunFrame();
        }
    }

    public static string Describe()
    {
        // The invariant culture keeps a point as the decimal sign; after Load alone, Time.time is
        // 1/64 and prints as t=0.016.
        string line = string.Format(CultureInfo.InvariantCulture, "t={0:F3} player {1} {2} camera {3}", Time.time, Player.LogicPos, Player.Shape, CameraFollow.transform.position);
        // The score and the credit count are added only once the score text is not empty.
        if (ScoreText.text != "")
        {
            // Counts credits by their own active flag, not by whether a parent hides them.
            line += $" score \"{ScoreText.text}\" credits {Credits.FindAll(credit => credit.gameObject.activeSelf).Count}";
        }
        return line;
    }

    private static void Build(string[] rows)
    {
        var mapManager = new GameObject("MapManager").AddComponent<MapManager>();
        var tiles = new GameObject("Tiles").AddComponent<Tilemap>();
        var masks = new GameObject("Masks").AddComponent<Tilemap>();
        var revealWall = new GameObject("RevealWall").AddComponent<Tilemap>();
        Vector3 start = new();
        int width = 0;
        for (int y = 0; y < rows.Length; y++)
        {
            // Rows are read bottom up: with three rows, y = 0 reads rows[2] and y = 2 reads
            // rows[0].
            string row = rows[rows.Length - 1 - y];
            // Rows may differ in length; the widest sets the camera's right bound, and cells past
            // the end of a shorter row stay empty.
            width = Math.Max(width, row.Length);
            for (int x = 0; x < row.Length; x++)
            {
                char c = row[x];
                // A digit maps by its offset from Event1, so '3' gives Event1 + 2; 'w' and 'b'
                // give a wall here as well as the mask below.
                GameTileType tileType = c switch { '#' or 'w' or 'b' => GameTileType.Wall, >= '1' and <= '4' => GameTileType.Event1 + (c - '1'), _ => GameTileType.None };
                GameTileType maskType = c switch { 'W' or 'w' => GameTileType.MaskW, 'B' or 'b' => GameTileType.MaskB, _ => GameTileType.None };
                if (tileType != GameTileType.None)
                {
                    tiles.SetTile(new(x, y, 0), Set(new GameTile(), "type", tileType));
                }
                if (maskType != GameTileType.None)
                {
                    masks.SetTile(new(x, y, 0), Set(new GameTile(), "type", maskType));
                }
                // With several 'P', the last one scanned wins, which is the rightmost on the
                // topmost such row of the text; with none, the player starts at the origin.
                if (c == 'P')
                {
                    start = new(x, y, 0);
                }
            }
        }
        // Each list holds one tilemap; these writes land before Awake, which the same frame runs
        // after Build returns.
        Set(mapManager, "tileTilemaps", new List<Tilemap> { tiles });
        Set(mapManager, "maskTilemaps", new List<Tilemap> { masks });
        Set(mapManager, "revealWallTilemap", revealWall);
        Set(mapManager, "revealWallTile", new Tile());

        var audioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
        var audioContainer = new GameObject("Audios").transform;
        // Each sound becomes a child of the container, with its AudioSource added first and its
        // name written to audioName.
        foreach (string audioName in new[] { "Bgm", "Rotate", "Sheep", "Get", "Win" })
        {
            var audio = new GameObject(audioName);
            audio.AddComponent<AudioSource>();
            Set(audio.AddComponent<StaticAudio>(), "audioName", audioName);
            audio.transform.SetParent(audioContainer, false);
        }
        Set(audioManager, "audioContainerTf", audioContainer);

        var player = new GameObject("Player");
        player.transform.localPosition = start;
        Player = player.AddComponent<PlayerMovement>();
        player.AddComponent<PlayerInput>();
        var playerSprites = new List<Sprite>();
        // Twelve blank sprites, Player0 to Player11, for playerSprites.
        for (int i = 0; i < 12; i++)
        {
            playerSprites.Add(new() { name = "Player" + i });
        }
        ScoreText = new GameObject("ScoreText").AddComponent<TextMeshPro>();
        // The credits are root objects, hidden from the start; Describe counts the ones shown
        // later.
        Credits = new() { NewRenderer("Credit0", null), NewRenderer("Credit1", null), NewRenderer("Credit2", null) };
        Credits.ForEach(credit => credit.gameObject.SetActive(false));
        // The three renderers are children of the player, so they follow its position.
        Set(Player, "sprRenderer", NewRenderer("Body", player.transform));
        Set(Player, "sprRendererCoverW", NewRenderer("CoverW", player.transform));
        Set(Player, "sprRendererCoverB", NewRenderer("CoverB", player.transform));
        Set(Player, "playerSprites", playerSprites);
        Set(Player, "scoreText", ScoreText);
        Set(Player, "creditSprs", Credits);
        // Linear in this build: 4 at time 0, 8 at 0.25, and 12 from 0.5 on.
        Set(Player, "fallSpeedCurve", new AnimationCurve(new Keyframe(0.0f, 4.0f), new Keyframe(0.5f, 12.0f)));
        // A single key makes the curve a constant 2 at every time.
        Set(Player, "jumpSpeedCurve", new AnimationCurve(new Keyframe(0.0f, 2.0f))); // the peak at the next typed line, to move on from

        var camera = new GameObject("Camera");
        camera.transform.localPosition = new(0.0f, 0.0f, -10.0f);
        camera.AddComponent<Camera>();
        var pixelPerfect = camera.AddComponent<PixelPerfectCamera>();
        pixelPerfect.assetsPPU = 32;
        CameraFollow = camera.AddComponent<CameraFollow>();
        CameraFollow.target = player;
        CameraFollow.mapLeftDownTf = new GameObject("MapLeftDown").transform;
        // The camera bounds leave one cell round the grid: ten columns and five rows give (-1, -1)
        // to (10, 5).
        CameraFollow.mapLeftDownTf.localPosition = new(-1.0f, -1.0f, 0.0f);
        CameraFollow.mapRightUpTf = new GameObject("MapRightUp").transform;
        CameraFollow.mapRightUpTf.localPosition = new(width, rows.Length, 0.0f);
        // Rises linearly from 0 at time 0 to 5 at time 1, then holds at 5.
        Set(CameraFollow, "moveSpeedCurve", new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 5.0f)));
    }

    private static SpriteRenderer NewRenderer(string name, Transform parent)
    {
        var renderer = new GameObject(name).AddComponent<SpriteRenderer>();
        // With a null parent the renderer stays a root object; false leaves its local position as
        // it is.
        renderer.transform.SetParent(parent, false);
        return renderer;
    }

    /// <summary>
    /// Sets a serialized field by its name, as the engine does before Awake.
    /// </summary>
    public static T Set<T>(T target, string field, object value)
    {
        // Finds instance fields of any access declared on the runtime type, plus the public or
        // protected ones it inherits. A name that is not found gives null from GetField, so
        // SetValue then throws a NullReferenceException, and a value of the wrong type throws an
        // ArgumentException.
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
        return target;
    }
}
