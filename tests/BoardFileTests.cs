/*
 * Tests for saving and loading board files, resizing a running level, level bundles, restarting
 * and the small UI components, run on the example's scenes. Most tests start from
 * World.Play(Boards.Quiet()), which gives a Level on a 7-wide board with the player on tile 45,
 * that is x 3, y 6. From there each test drives play through Game.Command and Engine frames and
 * checks the Level's board model against its drawn objects. File tests run inside
 * World.InTempFolder, so the files they write land in a folder they can inspect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Example;
using Match3;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>Board files, resizing and the small components, called on the example's scenes.</summary>
public class BoardFileTests
{
    [Fact]
    public void SaveBoardFileAndLoadBoardFileRoundTrip()
    {
        World.InTempFolder(dir =>
        {
            Level level = World.Play(Boards.Quiet());
            string before = level.board.Names();
            // The save goes to filename.xml in the current folder. The move that follows must
            // change the board, so the load below is seen to restore something.
            level.SaveBoardFile();
            Assert.True(File.Exists(Path.Combine(dir, "filename.xml")));
            Game.Command("left");
            Assert.NotEqual(before, level.board.Names());

            level.LoadBoardFile();
            Assert.Equal(before, level.board.Names());
            // After the load every coin's graphic must point back at the very coin at its index in
            // the reloaded board, not at one from the old board.
            Assert.All(level.coinGfxs, g => Assert.Same(level.board.coins[g.coin.index], g.coin));
            Assert.Same(level.coinGfxs[level.board.players[0].coin.index], level.player0.coinGfx);
            Game.Command("wait 60");
            Assert.Contains("player0", Game.Screen());
        });
    }

    [Fact]
    public void ResizeBoardKeepsTheCellsAndRedraws()
    {
        Level level = World.Play(Boards.Quiet());
        string[] old = level.board.Names().Split(" ");
        level.ResizeBoard(5, 5, 1, 1);
        Assert.Equal(5, level.board.width);
        Assert.Equal(25, level.tileGfxs.Length);
        // Offset 1,1 makes new cell (1,2) the old cell (2,3), which is index 2 + 3 * 7 = 23 on the
        // old 7-wide board.
        Assert.Equal(old[(1 + 1) + (2 + 1) * 7], Coin.GetNameFromId(level.board.At(1, 2).coin.id));
        // The player's old cell (3,6) maps to (2,5), which is outside a 5-high board, so the
        // player is expected on the bottom row at (2,4).
        Assert.Equal(level.board.At(2, 4).n, level.board.players[0].coin.n);
        Game.Command("wait 200");
        Assert.Equal(5, Game.Screen().Split('\n').Count(l => l.StartsWith("red") || l.StartsWith("blue") || l.StartsWith("yellow") || l.StartsWith("cyan") || l.StartsWith("player")));

        Game.Command("left");
        Assert.Equal(level.board.At(1, 4).n, level.player0.player.coin.n);
        // One move costs one of the six energy the level starts with.
        Assert.Equal(5, level.player0.energy);

        // Growing with an offset, then with a negative one: old cells stand where the offset puts
        // them, new cells are NONE, and one player coin stays.
        void Grow(int width, int height, int offsetX, int offsetY)
        {
            int oldWidth = level.board.width, oldHeight = level.board.height;
            string[] before = level.board.Names().Split(" ");
            level.ResizeBoard(width, height, offsetX, offsetY);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // The offset names the old cell that the new cell (x, y) shows. For example,
                    // Grow(7, 6, 1, 0) takes the player from (1,4) on the 5×5 board to (0,4).
                    int ox = x + offsetX, oy = y + offsetY;
                    bool kept = ox >= 0 && ox < oldWidth && oy >= 0 && oy < oldHeight;
                    Assert.Equal(kept ? before[ox + oy * oldWidth] : Coin.GetNameFromId(Coin.ID.NONE), Coin.GetNameFromId(level.board.At(x, y).coin.id));
                }
            Assert.Single(level.board.tiles, t => t.coin.id.HasFlag(Coin.ID.PLAYER));
        }
        Grow(7, 6, 1, 0);
        Assert.Equal(level.board.At(0, 4).n, level.player0.player.coin.n);
        // A negative offset moves old cells right and down: the player at (0,4) lands on (2,5).
        Grow(9, 8, -2, -1);
        Assert.Equal(level.board.At(2, 5).n, level.player0.player.coin.n);
        Game.Command("right");
        Assert.Equal(level.board.At(3, 5).n, level.player0.player.coin.n);

        // Sizes below three are raised to three in both directions. The move and frames after it
        // check that play still runs on the smallest board.
        level.ResizeBoard(2, 1);
        Assert.Equal(3, level.board.width);
        Assert.Equal(3, level.board.height);
        Game.Command("right");
        Game.Command("wait 200");
    }

    [Fact]
    public void ATileDrawnAgainKeepsOneArmourInletAndHarvester()
    {
        Level level = World.Play(Boards.Quiet());
        // Counts the enabled sprite renderers on active objects, so a redraw that added a second
        // armour or harvester sprite would raise the count.
        int Shown() => Engine.Objects.Count(o => o && o.activeInHierarchy && o.GetComponent<SpriteRenderer>() is SpriteRenderer r && r.enabled);
        // Index 42 is x 0, y 6, the bottom-left tile of the 7-wide board.
        TileGfx top = level.tileGfxs[0], bottom = level.tileGfxs[42];
        top.tile.armour = 1;
        top.UpdateId();
        int shown = Shown();
        top.UpdateId();
        bottom.UpdateId();
        Assert.Equal(shown, Shown());
    }

    [Fact]
    public void SaveLevelBundleWritesEveryLevelAndNothingForNone()
    {
        World.InTempFolder(dir =>
        {
            // An empty list must leave no bundle.xml behind.
            BoardData.SaveLevelBundle(new List<BoardData>());
            Assert.False(File.Exists(Path.Combine(dir, "bundle.xml")));
            BoardData.SaveLevelBundle(new List<BoardData> { BoardData.GameInit(), BoardData.TutorialInit() });
            using (var stream = File.OpenRead(Path.Combine(dir, "bundle.xml")))
            {
                var bundle = (BoardDataBundle)new XmlSerializer(typeof(BoardDataBundle)).Deserialize(stream);
                // The bundle keeps the order of the list: the game level is 7 wide, the tutorial
                // 3.
                Assert.Equal(new[] { 7, 3 }, bundle.list.Select(d => d.width));
            }
        });
    }

    [Fact]
    public void TryAgainAndNextLevelStartAgain()
    {
        Level level = World.Play(Boards.Quiet());
        Game.Command("left");
        Board played = level.board;
        level.TryAgain();
        // Trying again builds a new Board from the level's starting data rather than resetting the
        // played one.
        Assert.NotSame(played, level.board);
        Assert.Same(level.boardInit, level.board.data);
        Assert.Equal(Level.State.PLAY, level.state);
        // The x key is the one that kills the player in PlayTests, so NextLevel is checked from a
        // dead player.
        Game.Command("key x");
        level.NextLevel();
        Assert.False(level.player0.dead);
        Assert.Equal(Level.State.PLAY, level.state);
    }

    [Fact]
    public void ATutorialLevelStartsOnTheThreeByThreeBoardAndPlays()
    {
        World.Boot();
        Engine.RegisterScene("Main", () =>
        {
            Scenes.MainScene();
            // The registered Main scene sets the tutorial state before play begins, so "select"
            // starts the tutorial level.
            Game.Find<Level>().state = Level.State.TUTORIAL;
        });
        Game.Command("select");
        Level level = World.Level;
        Assert.Equal(3, level.board.width);
        // On the 3×3 board tile 7 is x 1, y 2; the left move takes the player to tile 6, x 0, y 2.
        Assert.Equal(7, level.player0.player.coin.n);
        Game.Command("left");
        Assert.Equal(6, level.player0.player.coin.n);
        Assert.Equal(Level.State.TUTORIAL, level.state);
    }

    [Fact]
    public void ButtonListEventSendsEveryClickAndFontsArePointFiltered()
    {
        World.Boot();
        var list = Game.Find<ButtonListEvent>();
        int clicks = 0;
        list.callback.AddListener(() => clicks++);
        Game.Command("click settings");
        Game.Command("click sound");
        // Each click on a listed button calls the list's callback once.
        Assert.Equal(2, clicks);
        Assert.Equal(FilterMode.Point, Game.Find<UnityHatesCrispFonts>().targets[0].material.mainTexture.filterMode);
    }
}
