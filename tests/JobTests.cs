/*
 * Builds each level from text rows through SceneTest.Load, drives it with held keys, and checks
 * the player, the map and the lines the audio sources printed. Rows are given top first: in a
 * three-row level the first string is y 2 and the last is y 0, and x counts characters from the
 * left. Press makes one LevelScene.Play call. RunFrames and Engine.RunFrame step single frames of
 * 1/64 second, so 64 frames make one second of game time.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>
/// One test a job of ../shared/JOBS.md that the level plays, then the rules that they rest on.
/// </summary>
public class JobTests : SceneTest
{
    [Fact]
    public void LoadLevelMapsTilesAndMasksAndRevealsMaskedWalls()
    {
        // The plain wall at (4, 1) and the w wall at (3, 1) both count as walls, and the mask sits
        // on the w cell. Digits 1 to 4 map to the four events.
        Load(".....1234", "P..w#....", "#########");
        var map = MapManager.Inst;
        // The reveal tilemap is a private field, so it is read by reflection, and renaming that
        // field breaks this test.
        var revealWall = (Tilemap)typeof(MapManager).GetField("revealWallTilemap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);

        Assert.True(map.AnyTileAt(ItemType.Wall, new(4, 1)) && map.AnyTileAt(ItemType.Wall, new(3, 1)));
        Assert.False(map.AnyTileAt(ItemType.Wall, new(2, 1)) || map.AnyTileAt(ItemType.Event2, new(5, 2)));
        Assert.True(map.AnyTileAt(ItemType.Event1, new(5, 2)) && map.AnyTileAt(ItemType.Event4, new(8, 2)));
        Assert.True(map.AnyMaskAt(ItemType.MaskW, new(3, 1)));
        Assert.NotNull(revealWall.GetTile(new(3, 1, 0)));
        Assert.Null(revealWall.GetTile(new(4, 1, 0)));
    }

    [Fact]
    public void WalkMovesOneCellWhileHeldAndFallsWithNothingUnder()
    {
        Load("P....", "###..", "#####");
        Press(KeyCode.D);
        // One press of D moves one cell, and the sprite reaches x 1.0 within the same press.
        Assert.Equal(new Vector2Int(1, 2), Player.LogicPos);
        Assert.Equal(1.0f, Player.transform.localPosition.x);

        // Three seconds of held RightArrow: the floor ends after x 2, so the player drops to y 1
        // and stops at x 4, the last column of the five-wide map.
        RunFrames(3 * 64, KeyCode.RightArrow);
        Assert.Equal(new Vector2Int(4, 1), Player.LogicPos);
    }

    [Fact]
    public void MoveBlockedOnBothHalvesNeitherMovesNorTumbles()
    {
        Load("P#.", "P#.", "###");
        Press(KeyCode.D);
        // The wall fills x 1 on both rows, so the player stays put, keeps its Up shape and prints
        // no Rotate sound.
        Assert.Equal(new Vector2Int(0, 1), Player.LogicPos);
        Assert.Equal(PlayerShape.Up, Player.Shape);
        Assert.Equal(0, Printed("play Rotate"));
    }

    [Fact]
    public void JumpRisesMaxJumpHeightThenFallsUntilItStands()
    {
        Load("..", "..", "..", "..", "P.", "##");
        int highest = 0;
        Press(KeyCode.W);
        // 128 frames make two seconds of game time, and the highest y is sampled before each
        // frame.
        for (int i = 0; i < 128; i++)
        {
            highest = System.Math.Max(highest, Player.LogicPos.y);
            Engine.RunFrame();
        }
        // From a start at y 1, a peak of 3 is two cells up, and the player must then land back on
        // the floor at y 1.
        Assert.Equal(3, highest);
        Assert.Equal(new Vector2Int(0, 1), Player.LogicPos);
        Assert.Equal(1.0f, Player.transform.localPosition.y);
    }

    [Fact]
    public void TumbleTurnsTheBodyRoundTheFreeHalf()
    {
        Load("...", "P#.", "###");
        Press(KeyCode.D);
        // Only the lower row is blocked, by the wall at (1, 1). The player ends at (0, 2) with
        // shape Right, after one Rotate sound and with the turn finished.
        Assert.Equal(new Vector2Int(0, 2), Player.LogicPos);
        Assert.Equal(PlayerShape.Right, Player.Shape);
        Assert.Equal(1, Printed("play Rotate"));
        Assert.False(Player.IsRotating);
    }

    [Fact]
    public void MaskedHalfPassesAWall()
    {
        // The B and b cells sit at y 2 on x 1 and 2, across the path.
        Load("..#..", ".Bb..", "P....", "#####");
        Press(KeyCode.D);
        Press(KeyCode.D);
        Press(KeyCode.D);
        Assert.Equal(new Vector2Int(3, 1), Player.LogicPos);
        // The shape is still Up, so the player walked through the masked row rather than tumbling.
        Assert.Equal(PlayerShape.Up, Player.Shape);
    }

    [Fact]
    public void BothHalvesMaskedTakesNoInput()
    {
        Load(".B..", "PW..", "####");
        // One frame of D moves the player to x 1, under masks at both (1, 2) and (1, 1). The W
        // that comes after eight idle frames must leave it there.
        RunFrames(1, KeyCode.D);
        RunFrames(8);
        RunFrames(1, KeyCode.W);
        Assert.Equal(new Vector2Int(1, 1), Player.LogicPos);
    }

    [Fact]
    public void UndoGoesBackToTheLastRecordedState()
    {
        Load("......", "P.....", "######");
        Press(KeyCode.D);
        Press(KeyCode.D);
        Press(KeyCode.D); // two seconds since the first record: the state before it is recorded
        // The first undo lands on (2, 1) and the second on the start, so two states were on
        // record.
        Press(KeyCode.Z);
        Assert.Equal(new Vector2Int(2, 1), Player.LogicPos);
        Press(KeyCode.Z);
        Assert.Equal(new Vector2Int(0, 1), Player.LogicPos);
    }

    [Fact]
    public void UndoWithOneRecordedStateGoesBackToIt()
    {
        Load("...", "P..", "###");
        // With only the starting state on record, undo keeps (0, 1) both before and after a move.
        Press(KeyCode.Z);
        Assert.Equal(new Vector2Int(0, 1), Player.LogicPos);
        Press(KeyCode.D);
        Press(KeyCode.Z);
        Assert.Equal(new Vector2Int(0, 1), Player.LogicPos);
    }

    [Fact]
    public void ResetReloadsTheActiveScene()
    {
        Load("...", "P..", "###");
        var before = Player;
        Press(KeyCode.D);
        // Control and R are held together in one press. The scene reload destroys the old player,
        // so Unity's bool test on it is false.
        Press(KeyCode.LeftControl, KeyCode.R);
        Assert.False(before);
        Assert.Equal(new Vector2Int(0, 1), Player.LogicPos);
    }

    [Fact]
    public void EventsEndInATimeScoreAndCredits()
    {
        // The events are 4 at (1, 3), 1 at (3, 3), 2 at (3, 1) below a gap in the y 2 floor, and 3
        // at (5, 1).
        Load("......", "P4.1..", "###...", "...2.3", "######");
        Press(KeyCode.D);
        Assert.False(MapManager.Inst.AnyTileAt(ItemType.Event4, new(1, 3)));
        Assert.Equal(1, Printed("play Get"));
        Press(KeyCode.D);
        Press(KeyCode.D);
        // Reaching Event1 at (3, 3) leaves the player busy and plays the Sheep sound.
        Assert.True(Player.IsBusy);
        Assert.Equal(1, Printed("play Sheep"));
        Press(KeyCode.D); // ignored while busy: it falls onto Event2
        Assert.Equal(new Vector2Int(3, 1), Player.LogicPos);
        Assert.False(Player.IsBusy);
        Press(KeyCode.Z); // the history before Event2 is cleared
        Assert.Equal(new Vector2Int(3, 1), Player.LogicPos);

        Press(KeyCode.D);
        Press(KeyCode.D);
        Assert.False(MapManager.Inst.AnyTileAt(ItemType.Event3, new(5, 1)));
        Assert.Equal(1, Printed("stop Bgm"));
        Assert.Equal(1, Printed("play Win"));
        // The score reads as minutes, a colon, two-digit seconds with three decimals, two spaces
        // and +1, and the text stays white.
        Assert.Matches(new Regex(@"^0:0\d\.\d{3}  \+1$"), LevelScene.ScoreText.text);
        Assert.Equal(Color.white, LevelScene.ScoreText.color);
        Assert.DoesNotContain(LevelScene.Credits, credit => credit.gameObject.activeSelf);
        // Each further press shows more credits: the first two after one press, the third after
        // two more, with Sheep played a second time.
        Press();
        Assert.True(LevelScene.Credits[0].gameObject.activeSelf && LevelScene.Credits[1].gameObject.activeSelf);
        Assert.False(LevelScene.Credits[2].gameObject.activeSelf);
        Press();
        Press();
        Assert.True(LevelScene.Credits[2].gameObject.activeSelf);
        Assert.Equal(2, Printed("play Sheep"));
    }

    [Fact]
    public void AudioPlaysAndStopsByNameAndIgnoresAnUnknownName()
    {
        Load("P.", "##");
        Assert.Equal(1, Printed("play Bgm"));
        // An unknown name is ignored: nothing is printed for it and nothing is thrown.
        AudioManager.Inst.PlayAudio("Nothing");
        AudioManager.Inst.StopAudio("Bgm");
        Assert.Equal(1, Printed("stop Bgm"));
        Assert.DoesNotContain("Nothing", output.ToString());
    }

    [Fact]
    public void CameraFollowsByItsCurveJumpsToAFarTargetAndStaysInsideTheMap()
    {
        string empty = new('.', 40);
        // This is a 40 by 6 map with the player at (0, 1). The start position implies half a
        // screen of 5 units wide and 2.8125 tall.
        Load(empty, empty, empty, empty, "P" + empty[1..], new string('#', 40));
        var camera = LevelScene.CameraFollow.transform;
        Assert.Equal(new Vector3(4.0f, 1.8125f, -10.0f), camera.position); // map corner (-1, -1) plus half a screen

        var target = new GameObject("Target");
        target.transform.localPosition = new(7.0f, 1.8125f, 0.0f);
        LevelScene.CameraFollow.target = target;
        Engine.RunFrame();
        Assert.Equal(4.0f + 5.0f / 64.0f, camera.position.x); // moveSpeedCurve at 3 units: 5 units a second

        target.transform.localPosition = new(30.0f, 1.8125f, 0.0f);
        // The target is 27 units ahead, so after one frame the camera sits 10 units behind it
        // instead of easing; the assert allows three decimal places.
        Engine.RunFrame();
        Assert.Equal(20.0f, camera.position.x, 3); // maxDistLimit, 10 units behind

        target.transform.localPosition = new(60.0f, 1.8125f, 0.0f);
        Engine.RunFrame();
        Assert.Equal(35.0f, camera.position.x); // map corner (40, 6) less half a screen
    }

    [Fact]
    public void CameraCentresOnAMapSmallerThanTheScreen()
    {
        Load("P..", "###");
        Press(KeyCode.D);
        // A 3 by 2 map is smaller than the screen, so the camera sits at its middle, (1, 0.5),
        // even after the player moves.
        Assert.Equal(new Vector3(1.0f, 0.5f, -10.0f), LevelScene.CameraFollow.transform.position);
    }
}
