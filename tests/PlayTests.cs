/*
 * Tests of play in the Main scene, driven through Game.Command, held directions, mouse frames and
 * PlayerPrefs set before the level starts. Each test starts a level with World.Play, optionally
 * with an action that sets preferences such as energy or help charges, then moves, waits frames
 * and checks the board, the player's energy and tile, score panels, hint charges, dialogs and the
 * text of Game.Screen. Most boards are the 7×7 MatchUp rows or Boards.Quiet, each with the player
 * on tile 45, x 3, y 6. Changes to one row of MatchUp set up a special coin beside the move.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Match3;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>Playing in Main, through the example's scene, input and loop.</summary>
public class PlayTests
{
    // Up makes a row of yellows on the bottom row.
    static readonly string[] MatchUp =
    {
        "R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R Y Y C R", "R B Y @ Y B Y"
    };

    /// <summary>
    /// Builds board data from text rows, one string a row.
    /// </summary>
    static BoardData Board(params string[] rows) => Boards.Data(rows);

    /// <summary>
    /// The name of the coin at (x, y), as used by the screen text.
    /// </summary>
    static string Cell(Level level, int x, int y) => Coin.GetNameFromId(level.board.At(x, y).coin.id);

    [Fact]
    public void ArrowsAndSwipesMoveThePlayerOneTileForOneEnergy()
    {
        Level level = World.Play(Boards.Quiet());
        Game.Command("left");
        // Tile 44 is one left of 45; the yellow that was there comes to (3,6).
        Assert.Equal(44, level.player0.player.coin.n);
        Assert.Equal("yellow", Cell(level, 3, 6));
        Assert.Equal(5, level.player0.energy);
        Game.Command("swipe up");
        // Swiping up moves from 44 to 44 - 7 = 37.
        Assert.Equal(37, level.player0.player.coin.n);
        Assert.Equal(4, level.player0.energy);

        // A swipe that locks left, then drags into the bottom band and is let go there: the next
        // tap on the player moves nothing.
        Vector3 Player() => level.player0.coinGfx.gameObject.transform.position + new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
        void Mouse(Vector3 at, bool button) { Engine.SetMouse(at, button); Engine.Frame(); }
        Vector3 start = Player();
        Mouse(start, true);
        Mouse(start + new Vector3(-16, 0), true);
        // The drag is held left by 16 pixels, then brought down to y 2 near the screen's bottom
        // before the button is let go.
        Mouse(new Vector3(start.x - 16, 2), true);
        Mouse(new Vector3(start.x - 16, 2), false);
        Game.Command("wait 60");
        // The released swipe moved the player left once, from 37 to 36.
        Assert.Equal(36, level.player0.player.coin.n);
        Mouse(Player(), true);
        Mouse(Player(), false);
        Game.Command("wait 60");
        // The tap on the player moved nothing, and energy shows only the three moves made: 6 - 3 =
        // 3.
        Assert.Equal(36, level.player0.player.coin.n);
        Assert.Equal(3, level.player0.energy);
    }

    [Fact]
    public void MovingIntoABlockPushesItsRowRound()
    {
        Level level = World.Play(Board("R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "R B block-cyan @ R B Y"));
        Game.Command("left");
        // The block cannot be swapped, so the whole bottom row turns left by one and the red at
        // the start comes round to the end.
        Assert.Equal("blue block-cyan player0 red blue yellow red", string.Join(" ", Enumerable.Range(0, 7).Select(x => Cell(level, x, 6))));
        Assert.Equal(5, level.player0.energy);
    }

    [Fact]
    public void AgainstTheEdgeThePlayerBumpsOnceAndStays()
    {
        Level level = World.Play(Boards.Quiet());
        Vector3 home = level.player0.coinGfx.gameObject.transform.localPosition;
        World.Hold(Player.Dir.DOWN, 8);
        // After 8 frames the player's coin is drawn away from its place by the bump.
        Assert.NotEqual(home, level.player0.coinGfx.gameObject.transform.localPosition);
        World.Hold(Player.Dir.DOWN, 40);
        // One bump a held direction: after it ends, holding on starts no other.
        Assert.Empty(level.animManager.groups);
        Assert.Equal(home, level.player0.coinGfx.gameObject.transform.localPosition);
        // The bump moves no coin and costs no energy.
        Assert.Equal(45, level.player0.player.coin.n);
        Assert.Equal(6, level.player0.energy);
    }

    [Fact]
    public void WithoutAutoRunAHeldKeyMovesOnceAndWithItRepeats()
    {
        Level level = World.Play(Boards.Quiet());
        World.Hold(Player.Dir.LEFT, 60);
        // Without autoRun a 60-frame hold is one move: 6 - 1 = 5 energy.
        Assert.Equal(5, level.player0.energy);

        level = World.Play(Boards.Quiet(), () => PlayerPrefs.SetInt("autoRun", 1));
        World.Hold(Player.Dir.LEFT, 60);
        // With autoRun on the same hold makes at least three moves.
        Assert.True(level.player0.energy < 4);
        Assert.True(level.player0.player.coin.n < 44);
    }

    [Fact]
    public void AtNoEnergyThePlayerDies()
    {
        Level level = World.Play(Boards.Quiet(), () => PlayerPrefs.SetInt("energy", 1));
        // With one energy left, one move brings it to zero and kills the player.
        Assert.Contains("energy 0 (dead)", Game.Command("left"));
        Assert.True(level.player0.dead);
    }

    [Fact]
    public void AMatchClearsRefillsEnergyScoresAndChains()
    {
        // After the yellows go, the cyans that drop line up with the one on row 5: a second match.
        string[] rows = (string[])MatchUp.Clone();
        // Row 4 gets two cyans at (2,4) and (3,4) to line up with the cyan that falls after the
        // yellows clear.
        rows[4] = "R B C C R B Y";
        Level level = World.Play(Board(rows), () => PlayerPrefs.SetInt("energy", 3));
        Game.Command("up");
        // The match refills the energy from 3 - 1 = 2 to 6.
        Assert.Equal(6, level.player0.energy);
        // Runs frames until the animations have finished, with 3000 frames as the bound.
        for (int i = 0; i < 3000 && level.animManager.groups.Count > 0; i++) Engine.Frame();
        Game.Command("wait 200");
        ScorePanel panel = level.scorePanels[0];
        // Three points a match: the chain made the second three.
        Assert.True(panel.score.value >= 6, "score " + panel.score.value);
        // The score shows as five digits, so 6 reads 00006.
        Assert.Equal(panel.score.value.ToString("D5"), panel.text.text);
        Assert.Contains(Coin.ID.CYAN, panel.handGfx.cardIds);
        Assert.DoesNotContain(level.board.tiles, t => t.coin.id == Coin.ID.NONE);
    }

    [Fact]
    public void FourInALineLeavesAnAllColourCoin()
    {
        string[] rows = (string[])MatchUp.Clone();
        // After moving up the bottom row holds yellows at x 2, 3, 4 and 5, four in a line.
        rows[6] = "R B Y @ Y Y B";
        Level level = World.Play(Board(rows));
        World.Hold(Player.Dir.UP, 1);
        // The all-colour coin is left where the player swapped the yellow in, (3,6).
        Assert.Equal(Coin.ID.ALL, level.board.At(3, 6).coin.coinId);
    }

    [Fact]
    public void ABombSwappedInBlasts()
    {
        string[] rows = (string[])MatchUp.Clone();
        // The bomb at (3,5) is swapped down to (3,6), under the player.
        rows[5] = "Y C R X B C R";
        rows[6] = "R B Y @ R B Y";
        Level level = World.Play(Board(rows));
        World.Hold(Player.Dir.UP, 1);
        Match blast = Assert.Single(level.board.matches);
        Assert.Equal(Match.Dir.BLAST, blast.dir);
        // The player is above the bomb, so the blast runs along the bottom row only: its seven
        // cells.
        Assert.Equal(7, blast.tiles.Count);
        Game.Command("wait 200");
        Assert.True(level.scorePanels[0].score.value >= 6);
    }

    [Fact]
    public void GemsOnTheBottomRowAreHarvestedOnAMove()
    {
        Level level = World.Play(Board("R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "G B Y @ R B Y"),
            () => PlayerPrefs.SetInt("energy", 3));
        Game.Command("left");
        // No match is made here: the harvested gem alone refills the energy from 2 to 6.
        Assert.Equal(6, level.player0.energy);
        Assert.NotEqual("gem", Cell(level, 0, 6));
        Game.Command("wait 200");
        Assert.True(level.scorePanels[0].score.value >= 1);
    }

    [Fact]
    public void DiceBesideAMatchCountDown()
    {
        string[] rows = (string[])MatchUp.Clone();
        rows[5] = "Y C die+3 Y Y C R";
        Level level = World.Play(Board(rows));
        World.Hold(Player.Dir.UP, 1);
        // The die at (2,5) sits above the yellows matched on the bottom row, so it counts down
        // from 3 to 2.
        Assert.Equal(2, level.board.At(2, 5).coin.count);
        Assert.Contains(level.board.At(2, 5), level.board.taps);
    }

    [Fact]
    public void ASkullInAMatchLocksItsNeighboursWhileItPlays()
    {
        string[] rows = (string[])MatchUp.Clone();
        rows[5] = "Y C R S Y C R";
        // Moving up drops the skull from (3,5) to (3,6), between the two on the bottom row: three
        // skulls.
        rows[6] = "R B S @ S B Y";
        Level level = World.Play(Board(rows));
        World.Hold(Player.Dir.UP, 1);
        // The match plays once the move has (16 frames).
        Game.Frames(20);
        // (4,5) is beside the skull at (4,6), so it is marked with death and locked while the
        // match plays.
        Assert.True(level.board.At(4, 5).death > 0);
        Assert.True(level.board.At(4, 5).locked > 0);
        Game.Command("wait 120");
        Assert.Equal(0, level.board.At(4, 5).death);
        // The player's tile was beside a skull: its energy drops to 1.
        Assert.Equal(1, level.player0.energy);
    }

    [Fact]
    public void ACageInAMatchBreaksAndTheCoinStays()
    {
        string[] rows = (string[])MatchUp.Clone();
        rows[6] = "R B yellow+cage @ Y B Y";
        Level level = World.Play(Board(rows));
        Coin caged = level.board.At(2, 6).coin;
        World.Hold(Player.Dir.UP, 1);
        // The cage breaks in the match but the yellow coin itself stays, the same object on the
        // same tile.
        Assert.Equal(Coin.ID.YELLOW, caged.id);
        Assert.Same(caged, level.board.At(2, 6).coin);
    }

    [Fact]
    public void ASlotsCoinTurnsItsOwnReels()
    {
        string[] rows = (string[])MatchUp.Clone();
        rows[0] = "slots+red B Y C R B Y";
        Level level = World.Play(Board(rows));
        CoinGfx slots = level.board.At(0, 0).coin.gfx;
        // The slots coin's graphic holds reel objects named slotsIn and slotsOut.
        Assert.Equal("slotsIn", slots.slotsInAnim.gameObject.name);
        Assert.Equal("slotsOut", slots.slotsOutAnim.gameObject.name);
    }

    [Fact]
    public void TheFifthCardRanksTheHandAndPaysItsCoins()
    {
        // A saved hand of yellow, yellow, blue and red with the fifth slot next, so the yellow
        // from the match completes three of a kind.
        Action threeYellows = () => PlayerPrefs.SetString("rank", JsonUtility.ToJson(new HandGfx.Data
        {
            ids = new[] { Coin.ID.YELLOW, Coin.ID.YELLOW, Coin.ID.BLUE, Coin.ID.RED, Coin.ID.NONE },
            index = 4
        }));
        Level level = World.Play(Board(MatchUp), threeYellows);
        Game.Command("up");
        Game.Command("wait 400");
        Assert.Equal(HandGfx.Rank.THREE, level.player0.lastRank);
        // Three for the match plus at least ten for the rank.
        Assert.True(level.scorePanels[0].score.value >= 3 + 10, "score " + level.scorePanels[0].score.value);

        // R while the ranked hand still flies: its Kill pays into the list being killed.
        level = World.Play(Board(MatchUp), threeYellows);
        Game.Command("up");
        // Runs frames until the ranked hand's graphic is in the animation list, with 400 frames as
        // the bound.
        for (int frames = 0; !level.animManager.gfxs.Any(g => g is HandGfx) && frames < 400; frames++) Engine.Frame();
        string before = level.board.Names();
        Assert.Contains(level.animManager.gfxs, g => g is HandGfx);
        // Restarting while that graphic still flies must not break the restart: energy is back to
        // 6, play goes on and the board is new.
        Assert.Contains("energy 6", Game.Command("key r"));
        Assert.Equal(Level.State.PLAY, level.state);
        Assert.NotEqual(before, level.board.Names());

        // No rank pays nothing.
        level = World.Play(Board(MatchUp), () => PlayerPrefs.SetString("rank", JsonUtility.ToJson(new HandGfx.Data
        {
            ids = new[] { Coin.ID.RED, Coin.ID.BLUE, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.NONE },
            index = 4
        })));
        // Set beforehand so that NONE below is seen to come from this hand.
        level.player0.lastRank = HandGfx.Rank.FLUSH;
        Game.Command("up");
        Game.Command("wait 400");
        Assert.Equal(HandGfx.Rank.NONE, level.player0.lastRank);
    }

    [Fact]
    public void WhileIdleTheHintWalksThePathAndSpendsAFreeCharge()
    {
        Level level = World.Play(Board(MatchUp));
        Vector3 target = level.TilePosition(3, 5);
        SpriteRenderer marker = level.player0.pathBoardGfx.renderer;
        int frames = 0;
        while ((marker.transform.localPosition.x != target.x || marker.transform.localPosition.y != target.y) && frames++ < 400) Engine.Frame();
        Assert.True(frames < 400);
        Assert.Equal(Player.Dir.UP, Assert.Single(level.pathBoard.path).dir);
        // Showing the hint used up one free charge, leaving two.
        Assert.Equal(2, level.player0.pathBoardGfx.charges);
        Assert.Contains("hint at 3,5", Game.Screen());
    }

    [Fact]
    public void PaidChargesWaitForTheHelpButton()
    {
        Level level = World.Play(Board(MatchUp), () =>
        {
            PlayerPrefs.SetInt("freeCharges", 0);
            PlayerPrefs.SetInt("help", 6);
        });
        Game.Command("wait 120");
        Assert.Contains("help 6, help button shown", Game.Screen());
        // With no free charges the hint waits: the help button is shown at its up position and the
        // marker stays clear.
        Assert.Equal(level.pathButton.up.x, level.pathButton.transform.localPosition.x);
        Assert.Equal(Color.clear, level.player0.pathBoardGfx.renderer.color);
        string screen = Game.Command("help");
        // A newline is added so "help 5" must end its line, not just begin a longer number.
        Assert.Contains("help 5\n", screen + "\n");
        Assert.Contains("hint at", screen);
        // The spent charge is saved to the help preference as well.
        Assert.Equal(5, PlayerPrefs.GetInt("help", 0));
    }

    [Fact]
    public void WithNoPathTheHelpButtonPlacesABomb()
    {
        Level level = World.Play(Boards.Quiet(), () =>
        {
            PlayerPrefs.SetInt("freeCharges", 0);
            PlayerPrefs.SetInt("help", 6);
            PlayerPrefs.SetInt("energy", 1);
        });
        Game.Command("wait 120");
        Assert.Null(level.pathBoard.path);
        Game.Command("click help");
        Assert.Equal(5, level.player0.pathBoardGfx.charges);
        // With no path to show, one charge buys a bomb on one of the player's three neighbours:
        // (2,6), (4,6) or (3,5).
        Assert.Single(new[] { level.board.At(2, 6), level.board.At(4, 6), level.board.At(3, 5) }, t => t.coin.coinId == Coin.ID.BOMB);
    }

    [Fact]
    public void AtNoChargesTheHelpButtonCashesIn()
    {
        Level level = World.Play(Boards.Quiet(), () =>
        {
            PlayerPrefs.SetInt("freeCharges", 0);
            PlayerPrefs.SetInt("help", 0);
            PlayerPrefs.SetInt("energy", 1);
        });
        Game.Command("wait 120");
        Game.Command("click help");
        Assert.Equal(Level.State.CASH_IN, level.state);
    }

    [Fact]
    public void CashInAsksThenPaysEveryTileAndEndsTheGame()
    {
        Level level = World.Play(Boards.Quiet());
        // C asks first; answering no closes the dialog and play goes on.
        Assert.Contains("dialog ConfirmCashIn", Game.Command("key c"));
        Game.Command("click no");
        Assert.False(Dialog.open);
        Assert.Equal(Level.State.PLAY, level.state);

        Game.Command("key c");
        Game.Command("click yes");
        Assert.Equal(Level.State.CASH_IN, level.state);
        // Waits up to 40 times for the GameOver scene to be loaded.
        for (int i = 0; i < 40 && Engine.ActiveScene != "GameOver"; i++) Game.Command("wait 0");
        Assert.Equal("GameOver", Engine.ActiveScene);
        // A 7×7 board has 49 tiles, so cashing in pays at least one point a tile.
        Assert.True(GameOverUI.score.value >= 49, "score " + GameOverUI.score.value);
    }

    [Fact]
    public void RewindReloadsTheBoardSavedBeforeTheLastMove()
    {
        Level level = World.Play(Boards.Quiet(), () => PlayerPrefs.SetInt("energy", 1));
        Game.Command("left");
        Game.Command("wait 60");
        // The dead player is offered a rewind that costs help charges; the screen shows six
        // available.
        Assert.Contains("spritetext rewindHelp: help x 6", Game.Screen());
        Game.Command("click yes");
        Game.Command("wait 60");
        // Read again from World.Level after the rewind, since the test takes the Level from there
        // rather than reusing the old reference.
        level = World.Level;
        Assert.False(level.player0.dead);
        Assert.Equal(45, level.player0.player.coin.n);
        Assert.Equal(5, level.player0.pathBoardGfx.charges);
        // Rewinding spends a paid charge, 6 to 5, and leaves the free charges off.
        Assert.False(level.player0.pathBoardGfx.freeCharges);
    }

    [Fact]
    public void WithNoChargesDeathGoesStraightToGameOver()
    {
        World.Play(Boards.Quiet(), () =>
        {
            PlayerPrefs.SetInt("freeCharges", 0);
            PlayerPrefs.SetInt("help", 0);
        });
        Game.Command("key x");
        // No charges to rewind with, so no dialog is offered.
        Assert.DoesNotContain("dialog", Game.Screen());
        Game.Command("wait 120");
        Assert.Equal("GameOver", Engine.ActiveScene);
    }

    [Fact]
    public void WhileIdleTheGameIsSaved()
    {
        World.Play(Boards.Quiet());
        Game.Command("left");
        BoardData saved = BoardData.LoadFromPrefs();
        // The saved board holds the moved player at 44 and the yellow it swapped at 45.
        Assert.Equal(44, saved.players[0]);
        Assert.Equal(Coin.ID.YELLOW, saved.coins[45]);
        Assert.Equal(5, PlayerPrefs.GetInt("energy", 0));
        Assert.Equal(3, PlayerPrefs.GetInt("help", 0));
        // The saved hand starts at its first card.
        Assert.Equal(0, JsonUtility.FromJson<HandGfx.Data>(PlayerPrefs.GetString("rank", "")).index);
    }

    [Fact]
    public void KeysRestartUndoAndTakeScreenshots()
    {
        Level level = World.Play(Boards.Quiet());
        Game.Command("left");
        Game.Command("key z");
        // Z undoes the left move: the player is back on 45 and the yellow back at (2,6).
        Assert.Equal(45, level.player0.player.coin.n);
        Assert.Equal("yellow", Cell(level, 2, 6));

        Game.Command("left");
        Board before = level.board;
        Game.Command("key r");
        Assert.NotSame(before, level.board);
        Assert.Equal(45, level.player0.player.coin.n);
        // R starts the level again on a new Board with full energy, 6.
        Assert.Equal(6, level.player0.energy);

        World.InTempFolder(dir =>
        {
            int n = MainUI.screenshotCount;
            Game.Command("key p");
            Game.Command("key p");
            // Two presses write two files, numbered on from the counter read before them.
            byte[] png = File.ReadAllBytes(Path.Combine(dir, "screenshot" + n + ".png"));
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            Assert.True(File.Exists(Path.Combine(dir, "screenshot" + (n + 1) + ".png")));
        });
    }
}
