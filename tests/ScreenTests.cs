/*
 * Drives the example game through its scenes with text commands and checks the rendered screen
 * text, the scene in use and the saved prefs. Each test boots on its own prefs file, often seeded
 * with a saved board, a best score or settings, and then steps frames or sends clicks and keys.
 * Scene changes, dialogs and fades depend on frame counts, so several checks come only after
 * Game.Frames or a "wait" command. Tests run one at a time because the game state is static.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Match3;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The start and the screens, through the example's scenes and commands.</summary>
public class ScreenTests
{
    /// <summary>
    /// Booting passes through the preload scene; once the title shows, the transition singleton
    /// must exist and be idle.
    /// </summary>
    [Fact]
    public void BootLoadsTheTitleThroughPreload()
    {
        World.Boot();
        Assert.Equal("Title", Engine.ActiveScene);
        Assert.True(Transition.inst);
        Assert.Equal(Transition.State.IDLE, Transition.inst.state);
    }

    [Fact]
    public void TitleShowsTheBestScoreAndGreysContinueWithoutASave()
    {
        // A saved best of 420 is shown padded to five digits, "00420". With no saved board,
        // continue is greyed out.
        World.Boot(() => PlayerPrefs.SetInt("best", 420));
        string screen = Game.Screen();
        Assert.Contains("text best 00420", screen);
        Assert.Contains("text continue (grey)", screen);
        Assert.Contains("menu > new game", screen);

        // Without a best in prefs, no best line is drawn at all. The background squares drift one
        // unit in x over two frames.
        World.Boot();
        Assert.DoesNotContain("best", Game.Screen());
        Transform background = Game.Find<BackgroundSquares>().transform;
        float x = background.localPosition.x;
        Game.Frames(2);
        Assert.Equal(x + 1f, background.localPosition.x);
    }

    [Fact]
    public void TitleMenuMovesOneItemAPressAndNudgesAtTheEnds()
    {
        // A saved board enables continue, so the cursor starts at index 0. Three downs reach index
        // 3, the "auto run" item.
        World.Boot(() => PlayerPrefs.SetString("boardData", JsonUtility.ToJson(Boards.Quiet())));
        MenuSlot menu = Game.Find<MenuSlot>();
        Assert.Equal(0, menu.selectionIndex);
        Game.Command("down");
        Assert.Equal(1, menu.selectionIndex);
        Game.Command("down");
        Game.Command("down");
        Assert.Contains("menu > auto run off", Game.Screen());
        Vector3 rest = menu.anchor.localPosition;
        // Setting the axis and then clearing it over two frames makes one press. At the last item
        // this press moves the anchor but not the selection.
        Engine.SetAxis("Vertical", -1);
        Engine.Frame();
        Engine.SetAxis("Vertical", 0);
        Engine.Frame();
        Assert.NotEqual(rest, menu.anchor.localPosition);
        // Within 60 frames the nudge eases back to its rest position, and the index is still 3.
        Game.Frames(60);
        Assert.Equal(rest, menu.anchor.localPosition);
        Assert.Equal(3, menu.selectionIndex);
        // Selecting the item flips both its label and the static PlayerControl.autoRun flag.
        Assert.Contains("text auto run on", Game.Command("select"));
        Assert.True(PlayerControl.autoRun);
    }

    [Fact]
    public void ADisabledItemDoesNothingWhenSelected()
    {
        // With no save, one "up" lands on the greyed continue item, and selecting it leaves the
        // title in place.
        World.Boot();
        Game.Command("up");
        Assert.Contains("menu > continue", Game.Screen());
        Game.Command("select");
        Assert.Equal("Title", Engine.ActiveScene);
    }

    [Fact]
    public void NewGameAsksBeforeClearingASaveThenOpensAFreshBoard()
    {
        // Because a save exists, New Game asks for confirmation first. Answering no keeps both the
        // scene and the saved board.
        string path = World.Boot(() => PlayerPrefs.SetString("boardData", JsonUtility.ToJson(Boards.Quiet())));
        Game.Command("down");
        Assert.Contains("dialog ConfirmNewGame", Game.Command("select"));
        Game.Command("click no");
        Assert.Equal("Title", Engine.ActiveScene);
        Assert.NotEqual(string.Empty, PlayerPrefs.GetString("boardData", ""));

        // The cursor is still on New Game, so selecting again reopens the dialog. Answering yes
        // starts Main with a score of zero and an energy of 6.
        Game.Command("select");
        string screen = Game.Command("click yes");
        Assert.Equal("Main", Engine.ActiveScene);
        Assert.Contains("spritetext score: 00000", screen);
        Assert.Contains("energy 6", screen);
        Board board = World.Level.board;
        Assert.Equal(7, board.width);
        Assert.Equal(7, board.height);
        Assert.Equal(45, board.players[0].coin.n);
        // No tile that carries the player bit may have an n other than 45, which is the start
        // cell's value.
        Assert.DoesNotContain(board.tiles, t => t.n != 45 && (t.coin.id & Coin.ID.PLAYER) != 0);
    }

    [Fact]
    public void ContinueOpensTheSavedBoardScoreHandEnergyAndCharges()
    {
        BoardData saved = Boards.Quiet();
        // The saved cash comes back as the score ("00123"), along with the energy, the help count
        // and a hand with two cards whose index is 2.
        Level level = World.Play(saved, () =>
        {
            PlayerPrefs.SetInt("cash", 123);
            PlayerPrefs.SetString("rank", JsonUtility.ToJson(new HandGfx.Data { ids = new[] { Coin.ID.RED, Coin.ID.BLUE, Coin.ID.NONE, Coin.ID.NONE, Coin.ID.NONE }, index = 2 }));
            PlayerPrefs.SetInt("energy", 4);
            PlayerPrefs.SetInt("help", 5);
            PlayerPrefs.SetInt("freeCharges", 0);
        });
        string screen = Game.Screen();
        Assert.Contains("spritetext score: 00123", screen);
        Assert.Contains("energy 4", screen);
        // Appending "\n" to the screen ensures "help 5" ends a line, so that "help 50" would not
        // match.
        Assert.Contains("help 5\n", screen + "\n");
        // The board's coin names must match the saved coins cell by cell, in order.
        Assert.Equal(string.Join(" ", saved.coins.Select(Coin.GetNameFromId)), level.board.Names());
        Assert.Equal(2, level.scorePanels[0].handGfx.cardIndex);
        Assert.Equal(new[] { Coin.ID.RED, Coin.ID.BLUE }, level.scorePanels[0].handGfx.cardIds.Take(2));
    }

    [Fact]
    public void SettingsToggleAndAreKeptAcrossARestart()
    {
        // Sound and auto run are toggled on the title, and then the engine quits. A reboot on the
        // same prefs path must show both settings again.
        string path = World.Boot();
        Assert.Contains("dialog Settings", Game.Command("click settings"));
        Game.Command("click sound");
        string screen = Game.Command("click autorun");
        Assert.Contains("text sound off", screen);
        Assert.Contains("text auto run on", screen);
        Game.Command("click close");
        Engine.Quit();

        PlayerControl.autoRun = false; // as a new process starts
        Game.Boot(path);
        screen = Game.Screen();
        Assert.Contains("text sound off", screen);
        Assert.Contains("text auto run on", screen);

        // With no save, select starts a game. The in-game settings dialog must show the reloaded
        // states, and toggling sound writes sfxOn=1 back to prefs.
        Game.Command("select");
        MainUI ui = MainUI.inst;
        Game.Command("click settings");
        Assert.Same(ui.sfxOffSprite, ui.sfxButton.image.sprite);
        Assert.Same(ui.autoRunOnSprite, ui.autoRunButton.image.sprite);
        Game.Command("click sound");
        Assert.Same(ui.sfxOnSprite, ui.sfxButton.image.sprite);
        Assert.Equal(1, PlayerPrefs.GetInt("sfxOn", 0));
    }

    [Fact]
    public void TheSettingsButtonFadesOutInADialogAndBackAfterItsWait()
    {
        // The settings button is opaque at first and goes fully transparent while a dialog is
        // open. It stays hidden just after closing and is opaque again within 120 frames.
        World.Play(Boards.Quiet());
        var image = Game.Find<SettingsButton>().image;
        Assert.Equal(1f, image.color.a, 3);
        Game.Command("click settings");
        Assert.Equal(0f, image.color.a, 3);
        Game.Command("click close");
        Assert.Equal(0f, image.color.a, 3);
        Game.Frames(120);
        Assert.Equal(1f, image.color.a, 3);
    }

    [Fact]
    public void EscapeOnTheTitleEndsTheProgram()
    {
        // On the title, escape asks the engine to quit.
        World.Boot();
        Game.Command("key escape");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EscapeInAGameSavesAndReturnsToTheTitle()
    {
        World.Play(Boards.Quiet());
        // One move right takes the player from cell 45 (x 3, y 6 on a 7-wide board) to 46, and the
        // energy from 6 to 5. Escape saves both before returning to the title, where continue is
        // now enabled.
        Game.Command("right");
        string screen = Game.Command("key escape");
        Assert.Equal("Title", Engine.ActiveScene);
        Assert.Contains("text continue\n", screen + "\n");
        Assert.Equal(46, BoardData.LoadFromPrefs().players[0]);
        Assert.Equal(5, PlayerPrefs.GetInt("energy", 0));
    }

    [Fact]
    public void QuitAsksFromTheSettingsAndClearsTheSave()
    {
        World.Play(Boards.Quiet());
        Game.Command("click settings");
        // ConfirmQuit waits in the queue while Settings is open, and opens as Settings closes.
        Assert.Contains("dialog ConfirmQuit", Game.Command("click quit"));
        Game.Command("click yes");
        Assert.Equal("Title", Engine.ActiveScene);
        // Confirming the quit clears the saved board, so continue is greyed again on the title.
        Assert.Contains("text continue (grey)", Game.Screen());
    }

    [Fact]
    public void MoreGamesOpensItsAddress()
    {
        World.Play(Boards.Quiet());
        Game.Command("click settings");
        // Console output is captured to read the printed line, and the real writer is put back in
        // finally, even if the command throws.
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try { Game.Command("click more"); }
        finally { Console.SetOut(console); }
        Assert.Contains("open url: https://games.example", output.ToString());
    }

    /// <summary>
    /// Starts a game with the given cash as the score and the given best. After "key x" and 60
    /// frames, the Rewind dialog opens; declining it reaches GameOver after 120 frames. The helper
    /// returns that screen.
    /// </summary>
    static string DieAndDecline(int cash, int best)
    {
        World.Play(Boards.Quiet(), () =>
        {
            PlayerPrefs.SetInt("cash", cash);
            PlayerPrefs.SetInt("best", best);
        });
        Game.Command("key x");
        Game.Command("wait 60");
        Assert.Contains("dialog Rewind", Game.Screen());
        Game.Command("click no");
        Game.Command("wait 120");
        Assert.Equal("GameOver", Engine.ActiveScene);
        return Game.Screen();
    }

    [Fact]
    public void GameOverShowsTheScoreAndTheBestOrANewBest()
    {
        // A score of 42 over a best of 40 shows "new best!" and stores 42 as the best, and space
        // restarts Main. Against a best of 100, the kept best is shown instead, and escape returns
        // to the title.
        Assert.Contains("spritetext text: score / 42 /  / new best! / 42", DieAndDecline(42, 40));
        Assert.Equal(42, PlayerPrefs.GetInt("best", 0));
        Game.Command("key space");
        Assert.Equal("Main", Engine.ActiveScene);

        Assert.Contains("spritetext text: score / 42 /  / best / 100", DieAndDecline(42, 100));
        Game.Command("key escape");
        Assert.Equal("Title", Engine.ActiveScene);
    }

    [Fact]
    public void NopeIsBackWhereItStartedAtTheEnd()
    {
        // With the first and last arguments equal (16, 16), the result is exactly the start value
        // 32. At 8 it is above 32.
        Assert.Equal(32.0, Easing.Nope(16, 32, 16, 16));
        Assert.True(Easing.Nope(8, 32, 16, 16) > 32.0);
    }
}
