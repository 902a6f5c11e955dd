/*
 * Tests of the board model's rules, run on boards built from text rows by Boards.Model without any
 * scene. Each test builds a small board, triggers a rule and checks the resulting tile indexes,
 * which run left to right and then top to bottom. CheckMatch must come first: it fills matches,
 * harvesting and taps, and ResolveMatch and DropCoins then work on what it found. Further tests
 * cover wrapping lines, player moves, the path search, BoardData resizing and copying, hand ranks
 * and weighted random picks.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
using Xunit;

/// <summary>The board model's rules in src/Match3.</summary>
public class BoardRulesTests
{
    /// <summary>
    /// Sorted tile indexes, so a match is compared by the cells it holds and not by the order in
    /// which they were found.
    /// </summary>
    static List<int> Cells(IEnumerable<Tile> tiles) => tiles.Select(t => t.n).OrderBy(n => n).ToList();

    [Fact]
    public void CheckMatchFindsRowsColumnsAndJunctions()
    {
        Board row = Boards.Model("R R R B Y", "B Y C Y B", "Y C B C Y", "C B Y B C", "B Y C Y @");
        Assert.True(row.CheckMatch());
        Assert.Equal(Match.Dir.HORIZ, Assert.Single(row.matches).dir);
        // On the 5-wide board the top row's first three cells are indexes 0, 1 and 2.
        Assert.Equal(new List<int> { 0, 1, 2 }, Cells(row.matches[0].tiles));

        Board column = Boards.Model("R B Y C B", "R Y C B Y", "R C B Y C", "B Y C B Y", "Y C B Y @");
        Assert.True(column.CheckMatch());
        Assert.Equal(Match.Dir.VERT, Assert.Single(column.matches).dir);
        // A column on a 5-wide board steps by five: 0, 5, 10.
        Assert.Equal(new List<int> { 0, 5, 10 }, Cells(column.matches[0].tiles));

        Board junction = Boards.Model("R R R B Y", "R Y C Y B", "R C B C Y", "C B Y B C", "B Y C Y @");
        Assert.True(junction.CheckMatch());
        Assert.Equal(Match.Dir.JUNCTION, Assert.Single(junction.matches).dir);
        // The row and the column share cell 0, so they come out as one junction match of five
        // cells instead of two matches.
        Assert.Equal(new List<int> { 0, 1, 2, 5, 10 }, Cells(junction.matches[0].tiles));

        Board none = Boards.Model("R R B B Y", "B Y C Y B", "Y C B C Y", "C B Y B C", "B Y C Y @");
        // Two in a row is not a match, so CheckMatch reports false.
        Assert.False(none.CheckMatch());
    }

    /// <summary>
    /// Runs a match through ResolveMatch with fresh lists and returns only the special coins it
    /// left and the tiles left empty for spawning; the test fails at once if there is no match to
    /// resolve.
    /// </summary>
    static (List<Coin> specials, List<Tile> spawn) Resolve(Board board)
    {
        Assert.True(board.CheckMatch());
        var spawn = new List<Tile>();
        var specials = new List<Coin>();
        board.ResolveMatch(spawn, specials, new List<Coin>(), new List<Tile>());
        return (specials, spawn);
    }

    [Fact]
    public void ResolveMatchLeavesTheSpecialOfItsShape()
    {
        var four = Resolve(Boards.Model("R R R R Y", "B Y C Y B", "Y C B C Y", "C B Y B C", "B Y C Y @"));
        Assert.Equal(Coin.ID.ALL, Assert.Single(four.specials).coinId);
        // Four cells clear but one coin stays as the all-colour special, leaving three tiles to
        // spawn.
        Assert.Equal(3, four.spawn.Count);

        var five = Resolve(Boards.Model("R R R R R", "B Y C Y B", "Y C B C Y", "C B Y B C", "B Y C Y @"));
        Assert.Equal(Coin.ID.NUKE, Assert.Single(five.specials).coinId);

        var junction = Resolve(Boards.Model("R R R B Y", "R Y C Y B", "R C B C Y", "C B Y B C", "B Y C Y @"));
        Coin bomb = Assert.Single(junction.specials);
        Assert.Equal(Coin.ID.BOMB, bomb.coinId);
        // The bomb stays on cell 0, where the row and the column cross; the other four cells of
        // the junction are spawned.
        Assert.Equal(0, bomb.n);
        Assert.Equal(4, junction.spawn.Count);
    }

    [Fact]
    public void TheSwappedCoinBecomesTheSpecial()
    {
        // Ten fresh boards: the marked coin must win every time, so a choice that varied between
        // runs would very likely fail here.
        for (int i = 0; i < 10; i++)
        {
            Board board = Boards.Model("R R R R Y", "B Y C Y B", "Y C B C Y", "C B Y B C", "B Y C Y @");
            // Cell (2,0) is the third coin of the four in a row.
            Coin swapped = board.At(2, 0).coin;
            swapped.swapped = true;
            Assert.Same(swapped, Assert.Single(Resolve(board).specials));
        }
    }

    [Fact]
    public void ASwappedBombBlastsAwayFromThePlayerAndANukeBlastsItsSquare()
    {
        // The bomb starts at (2,1), index 7, right above the player at (2,2), index 12; moving up
        // swaps them.
        Board bomb = Boards.Model("R B Y C R", "B Y X R B", "Y C @ B Y", "C R B Y C", "R Y C R B");
        bomb.players[0].Move(Player.Dir.UP);
        Assert.True(bomb.CheckMatch());
        Match blast = Assert.Single(bomb.matches);
        Assert.Equal(Match.Dir.BLAST, blast.dir);
        // The bomb now sits where the player was; the blast runs down and along its row.
        Assert.Equal(new List<int> { 10, 11, 12, 13, 14, 17, 22 }, Cells(blast.tiles));

        Board nuke = Boards.Model("R B Y C R", "B Y N R B", "Y C @ B Y", "C R B Y C", "R Y C R B");
        nuke.players[0].Move(Player.Dir.UP);
        Assert.True(nuke.CheckMatch());
        Match square = Assert.Single(nuke.matches);
        // The nuke clears the whole 5×5 board but the player's own tile, 25 - 1 = 24 cells.
        Assert.Equal(24, square.tiles.Count);
        // At(2,1) is where the player went after swapping with the nuke.
        Assert.DoesNotContain(nuke.At(2, 1), square.tiles);
    }

    [Fact]
    public void GemsAndSkullsOnTheBottomRowAreHarvested()
    {
        Board bottom = Boards.Model("R B Y C R", "B Y C R B", "Y C @ B Y", "C R B Y C", "G Y S R B");
        Assert.True(bottom.CheckMatch());
        // The gem at index 20 and the skull at index 22 sit on the bottom row of the 5-high board.
        Assert.Equal(new List<int> { 20, 22 }, Cells(bottom.harvesting));

        Board higher = Boards.Model("R B Y C R", "B Y C R B", "Y C @ B Y", "G R S Y C", "R Y C R B");
        // The same pair one row higher is not harvested, and with no match either CheckMatch
        // reports false.
        Assert.False(higher.CheckMatch());
    }

    [Fact]
    public void DiceBesideAMatchCountDownAndGoAtOne()
    {
        Board board = Boards.Model("R R R die+3 Y", "B Y C die+1 B", "Y C B C Y", "C B Y B C", "B Y C Y @");
        Assert.True(board.CheckMatch());
        Tile three = board.At(3, 0);
        // A die beside the match counts down by one, 3 to 2, and its tile is listed in taps.
        Assert.Equal(2, three.coin.count);
        Assert.Contains(three, board.taps);
        // The die on 1 is not beside the match, so it stays.
        Assert.Empty(board.harvesting);

        Board last = Boards.Model("R R R die+1 Y", "B Y C Y B", "Y C B C Y", "C B Y B C", "B Y C Y @");
        Assert.True(last.CheckMatch());
        // A die already on one is harvested instead of counted down.
        Assert.Contains(last.At(3, 0), last.harvesting);
    }

    /// <summary>
    /// Runs the full turn on a board that must have a match: find it, clear it, then drop coins
    /// along the inlet paths of the emptied tiles.
    /// </summary>
    static void MatchAndDrop(Board board)
    {
        var spawn = new List<Tile>();
        Assert.True(board.CheckMatch());
        board.ResolveMatch(spawn, new List<Coin>(), new List<Coin>(), new List<Tile>());
        board.DropCoins(board.GetInletPaths(spawn), spawn);
    }

    [Fact]
    public void DropCoinsFillsFromTheInletsAndSpawnsAtTheTop()
    {
        // The three reds on row 2 are indexes 10, 11 and 12, so the coins above them each fall one
        // row.
        Board board = Boards.Model("B Y C B Y", "C B Y C B", "R R R Y C", "B Y C B Y", "Y C B Y @");
        Coin top = board.At(0, 0).coin, middle = board.At(0, 1).coin;
        MatchAndDrop(board);
        Assert.Same(middle, board.At(0, 2).coin);
        Assert.Same(top, board.At(0, 1).coin);
        // The empty top cell is filled from the first spawn table.
        Assert.Contains(board.At(0, 0).coin.id, board.data.playIds[0]);
        // After dropping, every coin's own index must agree with the tile it now sits on.
        Assert.All(board.tiles, t => Assert.Equal(t.n, t.coin.n));
        Assert.Equal(3, board.data.spawnCount);
    }

    [Fact]
    public void TheSpawnTablesMoveOnEvery39SpawnsAndRestartWithABlock()
    {
        Board board = Boards.Model("B Y C B Y", "C B Y C B", "R R R Y C", "B Y C B Y", "Y C B Y @");
        // Setting the counter to its limit makes the three spawns of the next match step to the
        // next table.
        board.data.spawnCount = Board.SPAWN_NEW_IDS;
        MatchAndDrop(board);
        Assert.Equal(1, board.data.playIndex);
        Assert.Same(board.data.playIds[1], board.playIds);

        Board last = Boards.Model("B Y C B Y", "C B Y C B", "R R R Y C", "B Y C B Y", "Y C B Y @");
        // Starting on the last table: stepping past it goes back to playRestart, counts a second
        // cycle and drops in one red block.
        last.data.playIndex = last.data.playIds.Count - 1;
        last.data.spawnCount = Board.SPAWN_NEW_IDS;
        MatchAndDrop(last);
        Assert.Equal(last.data.playRestart, last.data.playIndex);
        Assert.Equal(2, last.data.spawnCycles);
        Assert.Single(last.tiles, t => t.coin.id == (Coin.ID.RED | Coin.ID.BLOCK));
    }

    [Fact]
    public void WrapCoinsTurnsALineUnlessItIsLocked()
    {
        Board board = Boards.Model("B Y C B", "R Y C P", "C B Y C", "Y C @ B");
        // Row 1 of the 4-wide board is indexes 4 to 7.
        Coin[] row = Enumerable.Range(4, 4).Select(n => board.tiles[n].coin).ToArray();
        Assert.True(board.WrapCoins(4, Player.Dir.RIGHT));
        // Wrapping right moves every coin one cell on, and the last coin comes round to the front.
        Assert.Equal(new[] { row[3], row[0], row[1], row[2] }, Enumerable.Range(4, 4).Select(n => board.tiles[n].coin));
        Assert.All(board.tiles, t => Assert.Equal(t.n, t.coin.n));

        board.At(2, 1).locked = 1;
        // Any locked tile in the line refuses the whole wrap, and the coins keep their places from
        // the wrap above.
        Assert.False(board.WrapCoins(4, Player.Dir.RIGHT));
        Assert.Equal(new[] { row[3], row[0], row[1], row[2] }, Enumerable.Range(4, 4).Select(n => board.tiles[n].coin));
    }

    [Fact]
    public void PlayerMovesSwapsPushesAndIsBlocked()
    {
        Board board = Boards.Model("B Y C B", "R block-red C P", "C @ Y C", "Y C R B");
        Player player = board.players[0];
        Coin right = board.At(2, 2).coin;
        // The player at (1,2) swaps with the coin at (2,2); the coin it displaced is marked as
        // swapped, which decides where a special lands.
        player.Move(Player.Dir.RIGHT);
        Assert.Equal(board.At(2, 2).n, player.coin.n);
        Assert.Same(right, board.At(1, 2).coin);
        Assert.True(right.swapped);

        // Into a block: the block's column turns up, the player with it.
        player.Move(Player.Dir.LEFT);
        Coin block = board.At(1, 1).coin;
        Coin bottom = board.At(1, 3).coin;
        // The block at (1,1) cannot be swapped, so the whole column turns up by one: the block
        // goes to (1,0), the player to (1,1), and the coin from (1,3) to (1,2).
        player.Move(Player.Dir.UP);
        Assert.Equal(Player.Dir.UP, player.wrap);
        Assert.Same(block, board.At(1, 0).coin);
        Assert.Equal(board.At(1, 1).n, player.coin.n);
        Assert.Same(bottom, board.At(1, 2).coin);

        // A locked tile stops the move.
        board.At(1, 0).locked = 1;
        int before = player.coin.n;
        player.Move(Player.Dir.UP);
        Assert.Equal(before, player.coin.n);
    }

    [Fact]
    public void CanMoveAndGetNeighbourSeeLockingCoins()
    {
        // The player in the bottom-left corner has only two neighbours, (0,2) and (1,3), and both
        // hold locking coins.
        Board boxed = Boards.Model("B Y C B", "R Y C P", "red+lock C Y C", "@ yellow+lock R B");
        Player player = boxed.players[0];
        Assert.False(player.CanMove(false));
        // With nowhere to go, GetNeighbour gives the player's own tile.
        Assert.Equal(player.coin.n, player.GetNeighbour());

        Board open = Boards.Model("B Y C B", "R Y C P", "red+lock C Y C", "@ Y R B");
        Assert.True(open.players[0].CanMove(false));
        Assert.Equal(open.At(1, 3).n, open.players[0].GetNeighbour());
        // Under the lock objective a locked tile blocks too.
        open.At(1, 3).locked = 1;
        Assert.False(open.players[0].CanMove(true));
    }

    /// <summary>
    /// Searches a deep copy of the board's data, so the board under test is not changed, stepping
    /// until SearchStep reports the end; 1000 steps is the bound, and the search must have
    /// completed within it.
    /// </summary>
    static PathBoard Search(Board board, int energy)
    {
        var path = new PathBoard(board.data.DeepCopy());
        path.StartSearch(board, energy);
        for (int i = 0; i < 1000 && !path.SearchStep(); i++) { }
        Assert.Equal(PathBoard.State.COMPLETE, path.state);
        return path;
    }

    [Fact]
    public void PathBoardFindsAMatchAndRefusesOneThatKillsThePlayer()
    {
        PathBoard found = Search(Boards.Model("B Y R C B", "R R @ Y C", "Y C B C Y", "C B Y B C", "B Y C Y B"), 1);
        // Moving up brings the red from (2,0) down to (2,1), next to the two reds on row 1: one
        // step is enough.
        Assert.Equal(Player.Dir.UP, Assert.Single(found.path).dir);

        // Skulls matched beside the player lock its tile: that path would kill it.
        PathBoard deadly = Search(Boards.Model("B Y S C B", "S S @ Y C", "Y C B C Y", "C B Y B C", "B Y C Y B"), 1);
        // With skulls in place of the reds the same step is the only match but kills the player,
        // so no path is found.
        Assert.Null(deadly.path);
    }

    [Fact]
    public void BoardDataInitResizeCopyAndLoad()
    {
        BoardData game = BoardData.GameInit();
        var data = new BoardData(2, 4, game.objective, game.initIds, game.playIds, new[] { 10 });
        // A width of two is raised to the minimum of three, giving 3 × 4 = 12 tiles.
        Assert.Equal(3, data.width);
        Assert.Equal(12, data.length);
        Assert.All(data.coins, c => Assert.Equal(Coin.ID.INIT, c));
        // The harvesters fill the bottom row, indexes 9, 10 and 11.
        Assert.Equal(new[] { 9, 10, 11 }, Enumerable.Range(0, 12).Where(i => data.tiles[i] == Tile.ID.HARVESTER));
        Assert.Equal(10, data.players[0]);

        BoardData grid = Boards.Data("R B Y C", "C R B Y", "Y C @ B", "B Y C R");
        grid.Resize(3, 3, 1, 1);
        // The offset 1,1 takes the old rows 1 to 3 and columns 1 to 3, so row 1 "C R B Y" gives
        // red, blue, yellow and the player lands in the centre.
        Assert.Equal(new[] { Coin.ID.RED, Coin.ID.BLUE, Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PLAYER, Coin.ID.BLUE, Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.RED }, grid.coins);
        Assert.Equal(4, grid.players[0]);
        // Sizes below three keep the board at 3 × 3.
        grid.Resize(1, 2);
        Assert.Equal(3, grid.width);
        Assert.Equal(9, grid.coins.Length);

        Board board = Boards.Model("R B Y", "C R B", "Y @ C");
        BoardData copy = board.data.CopyState();
        copy.coins[0] = Coin.ID.GEM;
        // CopyState gives a separate coin array: changing the copy leaves the board's data as it
        // was.
        Assert.Equal(Coin.ID.RED, board.data.coins[0]);

        board.At(0, 0).death = 2;
        board.data.LoadState(copy);
        board.data.players = new[] { 4 };
        // Loading pushes the data into the live board: the gem appears, the death counter is
        // cleared and the player moves to index 4, (1,1), even though the rows put it at (1,2).
        board.data.LoadStateToBoard(board);
        Assert.Equal(Coin.ID.GEM, board.At(0, 0).coin.id);
        Assert.Equal(0, board.At(0, 0).death);
        Assert.Same(board.At(1, 1).coin, board.players[0].coin);
        Assert.Equal(Coin.ID.PLAYER, board.players[0].coin.id);
    }

    [Fact]
    public void GetRankCountsWildCardsWithTheLargestGroup()
    {
        Coin.ID R = Coin.ID.RED, B = Coin.ID.BLUE, Y = Coin.ID.YELLOW, A = Coin.ID.ALL, G = Coin.ID.GEM;
        Assert.Equal(HandGfx.Rank.NONE, HandGfx.GetRank(new[] { R, B, Y, Coin.ID.CYAN, G }));
        Assert.Equal(HandGfx.Rank.TWO_PAIR, HandGfx.GetRank(new[] { R, R, B, B, Y }));
        Assert.Equal(HandGfx.Rank.FULL_HOUSE, HandGfx.GetRank(new[] { R, R, R, B, B }));
        // The all-colour coin joins the largest group: one wild with two reds ranks as three of a
        // kind.
        Assert.Equal(HandGfx.Rank.THREE, HandGfx.GetRank(new[] { A, R, R, B, Y }));
        // Two wilds with two reds make four of a kind.
        Assert.Equal(HandGfx.Rank.FOUR, HandGfx.GetRank(new[] { A, A, R, R, B }));
        // Five wilds are a flush.
        Assert.Equal(HandGfx.Rank.FLUSH, HandGfx.GetRank(new[] { A, A, A, A, A }));
    }

    [Fact]
    public void WeightedRandomIndexNeverPicksAZeroWeight()
    {
        XorRandom.Init(12345);
        // A new XorRandom is made for each pick after a single Init; both non-zero weights must
        // still turn up in 300 picks, so picks must differ between instances.
        var picks = Enumerable.Range(0, 300).Select(_ => new XorRandom().GetWeightedRandomIndex(new[] { 0f, 1f, 0f, 3f })).ToList();
        Assert.DoesNotContain(0, picks);
        Assert.DoesNotContain(2, picks);
        Assert.Contains(1, picks);
        Assert.Contains(3, picks);
    }
}
