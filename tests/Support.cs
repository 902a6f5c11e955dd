using System;
using System.IO;
using System.Linq;
using Example;
using Match3;
using UnityEngine;
using UnityStandIn;
using Xunit;

// The game keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Board data from rows of coin names, one letter or name a cell.</summary>
static class Boards
{
    public static Coin.ID Id(string token)
    {
        switch (token)
        {
            case "R": return Coin.ID.RED;
            case "B": return Coin.ID.BLUE;
            case "Y": return Coin.ID.YELLOW;
            case "C": return Coin.ID.CYAN;
            case "P": return Coin.ID.PINK;
            case "O": return Coin.ID.ORANGE;
            case "G": return Coin.ID.GEM;
            case "S": return Coin.ID.SKULL;
            case "A": return Coin.ID.ALL;
            case "X": return Coin.ID.BOMB;
            case "N": return Coin.ID.NUKE;
            case "@": return Coin.ID.PLAYER;
        }
        Coin.ID id = Coin.ID.NONE;
        foreach (string part in token.Split('+'))
            id |= Coin.stringToId.TryGetValue(part, out var named) ? named : Enum.Parse<Coin.ID>(part, true);
        return id;
    }

    /// <summary>The game's own settings (GameInit) on a board of these rows; '@' is the player.</summary>
    public static BoardData Data(params string[] rows)
    {
        string[][] cells = rows.Select(r => r.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray();
        int width = cells[0].Length, height = cells.Length;
        Coin.ID[] ids = cells.SelectMany(r => r.Select(Id)).ToArray();
        BoardData game = BoardData.GameInit();
        var data = new BoardData(width, height, game.objective, game.initIds, game.playIds,
            new[] { Array.IndexOf(ids, Coin.ID.PLAYER) }, game.energy) { playRestart = game.playRestart };
        data.coins = ids;
        return data;
    }

    public static Board Model(params string[] rows) => new Board(Data(rows), false);

    /// <summary>A 7 by 7 board with no match on it, the player in the middle of the bottom row.</summary>
    public static BoardData Quiet() => Data(
        "R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "R B Y C R B Y", "Y C R B Y C R", "R B Y @ R B Y");

    public static Tile At(this Board board, int x, int y) => board.tiles[x + y * board.width];
}

/// <summary>The example's game, booted on a prefs file of its own.</summary>
static class World
{
    public static string Prefs() => Path.Combine(Path.GetTempPath(), "match3-test-" + Guid.NewGuid().ToString("N") + ".json");

    /// <summary>Boots to the title; seed writes the prefs the run starts with.</summary>
    public static string Boot(Action seed = null)
    {
        string path = Prefs();
        if (seed != null)
        {
            Engine.Reset(path);
            seed();
            PlayerPrefs.Save();
        }
        Game.Boot(path);
        return path;
    }

    /// <summary>Boots straight into Main on the saved board given, by the title's continue.</summary>
    public static Level Play(BoardData board, Action seed = null)
    {
        Boot(() =>
        {
            PlayerPrefs.SetString("boardData", JsonUtility.ToJson(board));
            seed?.Invoke();
        });
        Game.Command("select");
        Assert.Equal("Main", Engine.ActiveScene);
        return Level;
    }

    public static Level Level => Game.Find<Level>();

    /// <summary>Runs act in a new temporary working folder, for the files the game writes there.</summary>
    public static void InTempFolder(Action<string> act)
    {
        string cwd = Directory.GetCurrentDirectory();
        string dir = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(dir);
        try { act(dir); }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    /// <summary>Holds an arrow (and its axis) for the frames given, then lets go.</summary>
    public static void Hold(Player.Dir dir, int frames)
    {
        KeyCode key = dir == Player.Dir.LEFT ? KeyCode.LeftArrow : dir == Player.Dir.RIGHT ? KeyCode.RightArrow
            : dir == Player.Dir.UP ? KeyCode.UpArrow : KeyCode.DownArrow;
        string axis = dir == Player.Dir.LEFT || dir == Player.Dir.RIGHT ? "Horizontal" : "Vertical";
        float value = dir == Player.Dir.LEFT || dir == Player.Dir.DOWN ? -1 : 1;
        Engine.PressKey(key);
        Engine.SetAxis(axis, value);
        Game.Frames(frames);
        Engine.ReleaseKey(key);
        Engine.SetAxis(axis, 0);
    }

    public static string Names(this Board board) => string.Join(" ", board.tiles.Select(t => Coin.GetNameFromId(t.coin.id)));
}
