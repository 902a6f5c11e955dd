/*
 * Keeps a match-three grid of tiles and coins built from a BoardData, finds matching runs and the
 * blasts, harvests and dice taps they cause, and refills emptied cells. Init links each tile to
 * its straight, wrap-around and inlet neighbours, then places coins and can re-roll any starting
 * matches. SwapCoins, which records coinSwap, or WrapCoins move coins; CheckMatch then rebuilds
 * matches, harvesting and taps, which ResolveMatch, GetMatchTiles and ClearTileMatches read.
 * GetInletPaths orders the tiles to refill, and DropCoins slides coins down inlets and reuses
 * removed coins through SpawnCoin. sweepCount and getInletCount act as stamps in tile.collect and
 * tile.getCount, so earlier marks never need clearing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Match3 {
    public class Board {
        /// <summary>
        /// Static counter shared by every Board; each constructor takes its current value as
        /// boardNum and then increments it, so boards are numbered 0, 1, 2 in creation order.
        /// </summary>
        public static int boardCount = 0;
        /// <summary>
        /// Prefix for the log lines written by NoMatch.
        /// </summary>
        public int boardNum;
        public int width;
        public int height;
        /// <summary>
        /// Tile and coin count, width*height; index n maps to column n % width and row n / width,
        /// so on a 4-wide board index 6 is column 2, row 1.
        /// </summary>
        public int length;
        /// <summary>
        /// Stamp for the current sweep: CheckMatch increments it before each pass and writes it
        /// into tile.collect, so a tile belongs to this pass only while its collect equals
        /// sweepCount.
        /// </summary>
        public int sweepCount;
        /// <summary>
        /// Same stamping scheme for GetInletPaths, written into tile.getCount.
        /// </summary>
        public int getInletCount;
        /// <summary>
        /// Count of coins carrying the MARKER flag, less any that addPlayer turned into players.
        /// </summary>
        public int markers;
        /// <summary>
        /// Count of tiles whose data flags include ARMOUR, set by InitTiles.
        /// </summary>
        public int armour;
        public int gems;
        public BoardData data;
        /// <summary>
        /// Players in creation order; addPlayer uses the current count both as the new player's
        /// number and as its index into data.players.
        /// </summary>
        public List<Player> players;
        /// <summary>
        /// Coins of the last SwapCoins call; CheckMatch reads b for glass harvesting and bomb or
        /// nuke blasts, and a to pick the blast direction.
        /// </summary>
        public CoinPair coinSwap;
        /// <summary>
        /// Combined result of the last CheckMatch: horizontal, vertical, junction and blast
        /// matches, in that order.
        /// </summary>
        public List<Match> matches;
        /// <summary>
        /// Tiles whose coins are removed without forming a match: a swapped glass coin, ready
        /// harvesters and dice whose count has run out.
        /// </summary>
        public List<Tile> harvesting;
        /// <summary>
        /// Dice tiles whose count CheckMatch lowered without exhausting it.
        /// </summary>
        public List<Tile> taps;
        /// <summary>
        /// Snapshots of data pushed by BackupState and popped by RestoreBackup, newest first.
        /// </summary>
        public Stack<BoardData> backups;
        public System.Random rng;
        public Coin.ID[] initIds;
        /// <summary>
        /// Pool SpawnCoin draws from; starts as data.playIds[0] and is replaced each time
        /// data.playIndex moves.
        /// </summary>
        public Coin.ID[] playIds;
        public Tile[] tiles;
        public Coin[] coins;
        /// <summary>
        /// Tiles flagged as harvesters, gathered once by InitTiles so CheckMatch need not scan the
        /// whole board for them.
        /// </summary>
        public Tile[] harvesters;
        public const int MAX_PLAYERS = 1;
        /// <summary>
        /// Number of spawns between steps of data.playIndex; see SpawnCoin.
        /// </summary>
        public const int SPAWN_NEW_IDS = 39;
        /// <summary>
        /// Upper bound on a spawned die's face value.
        /// </summary>
        public const int DICE_MAX = 6;
        public static List<BoardData> levels = new List<BoardData>();
        /// <summary>
        /// Per-sweep match lists, cleared at the start of each CheckMatch and merged into matches
        /// at its end.
        /// </summary>
        private List<Match> horizMatches;
        private List<Match> vertMatches;
        private List<Match> junctionMatches;
        private List<Match> blastMatches;

        public Board(BoardData data, bool noMatch) {
            this.boardNum = boardCount++;
            this.data = data;
            Init(noMatch);
            // rng is still null while Init runs, so nothing reached from Init may call SpawnCoin.
            this.rng = new System.Random();
        }

        /// <summary>
        /// Rebuilds every tile, coin, list and counter from data, discarding the previous board
        /// state, including any snapshots in backups. Tiles must exist before coins because
        /// InitCoins places each coin on tiles[n].
        /// </summary>
        public void Init(bool noMatch = true) {
            this.width = data.width;
            this.height = data.height;
            this.initIds = data.initIds;
            this.playIds = data.playIds[0];
            this.length = width*height;
            this.sweepCount = 0;
            this.getInletCount = 0;
            this.matches = new List<Match>();
            this.horizMatches = new List<Match>();
            this.vertMatches = new List<Match>();
            this.junctionMatches = new List<Match>();
            this.blastMatches = new List<Match>();
            this.harvesting = new List<Tile>();
            this.taps = new List<Tile>();
            this.players = new List<Player>();
            this.backups = new Stack<BoardData>();
            InitTiles();
            InitCoins(noMatch);
            // Only one player is added here, taken from data.players[0].
            if (data.players.Length > 0) {
                addPlayer();
            }
       }

        /// <summary>
        /// Creates one tile per cell from data.tiles, then links each to its neighbours. left,
        /// right, up and down stay null at the board edges, while the wrap links join opposite
        /// edges so WrapCoins can rotate a whole line; inlet is the tile above and is null on the
        /// top row, which is where DropCoins spawns new coins.
        /// </summary>
        private void InitTiles() {
            Tile t;
            Tile.indexCount = 0;

            this.tiles = new Tile[this.length];
            this.armour = 0;
            for (int n = 0; n < this.length; n++) {
                // The column becomes x and the row becomes y.
                t = new Tile(n % this.width, n / this.width, data.tiles[n]);
                t.n = n;
                tiles[n] = t;
                if ((data.tiles[n] & Tile.ID.ARMOUR) != 0) {
                    this.armour++;
                }
            }
            List<Tile> harvList = new List<Tile>();
            for (int n = 0; n < this.length; n++) {
                t = tiles[n];
                int col = n % this.width;
                int row = n / this.width;
                
                // assign wraps
                if (col > 0) {
                    t.left = t.wrapLeft = tiles[n - 1];
                }
                else {
                    // The leftmost tile wraps to the last tile of the same row; with width 4 and
                    // row = 1 that is index 7.
                    t.wrapLeft = tiles[(row+1)*this.width-1];
                }
                
                if (col < this.width - 1) {
                    t.right = t.wrapRight = tiles[n + 1];
                }
                else {
                    // The rightmost tile wraps to the first tile of its row; with width 4 and
                    // row = 1 that is index 4.
                    t.wrapRight = tiles[row*this.width];
                }
                
                if (row > 0) {
                    t.inlet = tiles[n - this.width];
                    t.up = t.wrapUp = tiles[n - this.width];
                }
                else {
                    // A top-row tile wraps to the same column on the bottom row; width 4, height
                    // 3, col = 1 gives 1 + 8 = 9.
                    t.wrapUp = tiles[col + (this.length - this.width)];
                }
                
                if (row < this.height - 1) {
                    t.down = t.wrapDown = tiles[n + this.width];
                }
                else {
                    // A bottom-row tile wraps to the same column on the top row, which is index
                    // col.
                    t.wrapDown = tiles[col];
                }

                if (tiles[n].harvester) {
                    harvList.Add(tiles[n]);
                }
            }

            harvesters = harvList.ToArray();
        }

        /// <summary>
        /// Creates a coin for each tile from data.coins and links tile and coin both ways through
        /// t.coin and c.n. When noMatch is true the coin constructor also receives data, and
        /// NoMatch then re-rolls any starting matches.
        /// </summary>
        private void InitCoins(bool noMatch) {
            Tile t;
            Coin c;

            Coin.indexCount = 0;
            this.coins = new Coin[this.length];
            markers = 0;
            for (int n = 0; n < this.length; n++) {
                if ((data.coins[n] & Coin.ID.MARKER) != 0) {
                    markers++;
                }
                t = tiles[n];
                c = new Coin(t.x, t.y, data.coins[n], noMatch ? data : null);
                c.n = t.n;
                t.coin = c;
                this.coins[n] = c;
            }

            // Seeds coinSwap so CheckMatch can read it before any swap; on a one-tile board 1 %
            // length is 0 and both entries are the same coin.
            this.coinSwap = new CoinPair(coins[0], coins[1%length]);
            if (noMatch) {
                NoMatch(10);
            }
        }

        /// <summary>
        /// Turns the coin at the next position listed in data.players into a PLAYER coin and wraps
        /// it in a new Player numbered by players.Count. data.players needs more entries than
        /// players already holds, or the index read fails.
        /// </summary>
        public void addPlayer() {
            Coin c = coins[data.players[players.Count]];
            Player p = new Player(players.Count, c, this);
            players.Add(p);
            // The marker tally drops because this coin stops being a marker once its id is
            // replaced.
            if ((c.id & Coin.ID.MARKER) != 0) {
                markers--;
            }
            c.SetId(Coin.ID.PLAYER);
            // The coin's count stores the player's number.
            c.SetCount(p.n);
        }

        public void BackupState() {
            backups.Push(data.CopyState());
        }

        /// <summary>
        /// Loads the newest snapshot back into data and then onto the board; Stack.Pop throws
        /// InvalidOperationException when no BackupState snapshot is left.
        /// </summary>
        public void RestoreBackup() {
            data.LoadState(backups.Pop());
            data.LoadStateToBoard(this);
        }

        // repeatedly re-roll matching coins, up to maxIterations times
        private void NoMatch(int maxIterations) {
            // n counts re-roll rounds. Because of the post-increment, with maxIterations 10 the
            // body runs at most 10 times, and if matches remain the eleventh test pushes n to 11,
            // so n > maxIterations marks failure. When CheckMatch returns false first, && skips
            // the increment and n is the exact number of rounds.
            int n = 0;
            while (CheckMatch() && (n++ < maxIterations)) {
                foreach (Match m in matches) {
                    foreach (Tile t in m.tiles) {
                        // Each matched coin gets its id drawn again from its data entry; clearing
                        // match and special keeps the next CheckMatch from treating these tiles as
                        // junction members.
                        t.coin.InitCoinId(data.coins[t.coin.index], data);
                        t.match = null;
                        t.special = false;
                    }
                }
                // Harvest-ready coins are re-rolled too, since CheckMatch counts them as a result
                // as well.
                foreach (Tile t in harvesting) {
                    t.coin.InitCoinId(data.coins[t.coin.index], data);
                }
            }
            if (n > maxIterations && CheckMatch()) {
                // The final CheckMatch reruns detection, and its match marks are cleared so the
                // board starts without pending matches.
                ClearTileMatches();
                Debug.Log(boardNum + ":no match failed after "+maxIterations+" iterations");
            }
            else {
                Debug.Log(boardNum+":no match took "+n+" iterations");
            }
        }

        /// <summary>
        /// Takes a coin from reserve, gives it a new random id and places it on tile. Every
        /// SPAWN_NEW_IDS spawns the pool moves to the next entry of data.playIds; passing the end
        /// of that list returns to data.playRestart, starts a new spawn cycle and turns the current
        /// spawn into a block.
        /// </summary>
        public Coin SpawnCoin(Tile tile, Stack<Coin> reserve) {
            Coin.ID id = playIds[rng.Next(playIds.Length)];
            if (id == Coin.ID.DIE) {
                // Die faces run from 1 to the spawn cycle count, capped at DICE_MAX: with
                // spawnCycles 3, rng.Next(1, 4) gives 1, 2 or 3, and from cycle 6 on any of 1 to
                // 6.
                int n = data.spawnCycles <= DICE_MAX ? data.spawnCycles : DICE_MAX;
                id |= (Coin.ID)rng.Next(1, n + 1);
            }
            if (id == Coin.ID.SLOTS) {
                id |= Coin.slotsIds[rng.Next(Coin.slotsIds.Length)];
            }
            // The check comes before the increment, so the spawn that finds spawnCount at 39 is
            // the fortieth since the count began: it wraps the count to 0, the increment leaves it
            // at 1, and 38 more spawns bring it back to 39.
            if (data.spawnCount >= SPAWN_NEW_IDS) {
                data.spawnCount -= SPAWN_NEW_IDS;
                data.playIndex++;
                if (data.playIndex >= data.playIds.Count) {
                    data.playIndex = data.playRestart;
                    // The block id replaces whatever was rolled; cycle k uses blockDropIds[k - 1]
                    // while k is within that array, and a plain BLOCK after that.
                    if (data.spawnCycles <= Coin.blockDropIds.Length) {
                        id = Coin.blockDropIds[data.spawnCycles-1] | Coin.ID.BLOCK;
                    }
                    else {
                        id = Coin.ID.BLOCK;
                    }
                    data.spawnCycles++;
                }
                // The pool is refreshed whether or not the index wrapped, so the next spawn draws
                // from the new entry.
                playIds = data.playIds[data.playIndex];
            }
            // Reserve must still hold a coin; Stack.Pop throws InvalidOperationException when it
            // is empty.
            Coin c = reserve.Pop();
            c.x = tile.x;
            c.y = tile.y;
            c.SetId(id);
            c.n = tile.n;
            tile.coin = c;
            data.spawnCount++;
            return c;
        }

        /// <summary>
        /// Exchanges the coins on tiles a and b, updating each coin's position and index, and
        /// records the pair in coinSwap. coinSwap.b is the coin that started on b and now sits on
        /// a, so tiles[coinSwap.b.n] in CheckMatch is tile a.
        /// </summary>
        public void SwapCoins(int a, int b) {
            Coin coinA = tiles[a].coin;
            Coin coinB = tiles[b].coin;
            int bAx = coinA.x;
            int bAy = coinA.y;
            int bBx = coinB.x;
            int bBy = coinB.y;
            coinA.x = bBx;
            coinA.y = bBy;
            coinA.n = b;
            coinB.x = bAx;
            coinB.y = bAy;
            coinB.n = a;
            tiles[a].coin = coinB;
            tiles[b].coin = coinA;
            coinSwap.a = coinA;
            coinSwap.b = coinB;
        }

        /// <summary>
        /// Rotates the whole row (LEFT or RIGHT) or column (UP or DOWN) through tile n by one step
        /// with wrap-around. Returns false, changing nothing, when any tile in that line is locked
        /// or holds a locking coin.
        /// </summary>
        public bool WrapCoins(int n, Player.Dir dir) {
            
            int xx = n % this.width;
            int yy = n / this.width;

            Tile t;
            if ((dir & (Player.Dir.RIGHT | Player.Dir.LEFT)) != 0) {
                for (int xt = yy*this.width; xt < (yy + 1)*this.width; xt++) {
                    t = tiles[xt];
                    if (t.locked > 0 || t.coin.locking) {
                        return false;
                    }
                }
            }
            else if ((dir & (Player.Dir.UP | Player.Dir.DOWN)) != 0) {
                for (int xt = xx; xt < this.length; xt = xt + this.width) {
                    t = tiles[xt];
                    if (t.locked > 0 || t.coin.locking) {
                        return false;
                    }
                }
            }

            // limit is the wrap neighbour of the start in dir; the loop steps from the start by
            // Player.flipDir[dir], each tile taking the coin of the tile it steps to, until that
            // tile is limit, which then gets the saved start coin. Width 4, row 0, n = 1, dir
            // RIGHT, if flipDir gives LEFT: tile 1 takes coin 0, tile 0 takes coin 3, tile 3 takes
            // coin 2, and tile 2 gets coin 1.
            t = tiles[n];
            Tile next = null;
            Tile limit = WrapTile(t, dir);
            Coin temp = t.coin;
            t.coin = null;
            Player.Dir d = Player.flipDir[dir];

            do {
                next = WrapTile(t, d);
                t.coin = next.coin;
                t.coin.x = t.x;
                t.coin.y = t.y;
                t.coin.n = t.n;
                next.coin = null;
                t = next;
            } while(next != limit);
            limit.coin = temp;
            temp.x = t.x;
            temp.y = t.y;
            temp.n = t.n;
            return true;
        }

        /// <summary>
        /// Returns the wrap link for a single direction; NONE or combined flags give null.
        /// </summary>
        public Tile WrapTile(Tile t, Player.Dir dir) {
            switch (dir) {
                case Player.Dir.UP:
                return t.wrapUp;
                case Player.Dir.RIGHT:
                return t.wrapRight;
                case Player.Dir.DOWN:
                return t.wrapDown;
                case Player.Dir.LEFT:
                return t.wrapLeft;
                default:
                return null;
            }
        }

        /// <summary>
        /// Lists the row through n for a horizontal dir or the column for a vertical one, in
        /// ascending index order; any other dir gives an empty list.
        /// </summary>
        public List<Tile> GetLineOfTiles(int n, Player.Dir dir) {
            int xx = n % this.width;
            int yy = n / this.width;

            List<Tile> tilesList = new List<Tile>();

            if ((dir & (Player.Dir.RIGHT | Player.Dir.LEFT)) != 0) {
                for (int xt = yy*this.width; xt < (yy + 1)*this.width; xt++) {
                    tilesList.Add(tiles[xt]);
                }
            }
            else if ((dir & (Player.Dir.UP | Player.Dir.DOWN)) != 0) {
                for (int xt = xx; xt < this.length; xt = xt + this.width) {
                    tilesList.Add(tiles[xt]);
                }
            }
            return tilesList;
        }

        /// <summary>
        /// Scans the board and rebuilds matches, harvesting and taps, returning true when any match
        /// or harvest is pending. Rows are swept before columns so the column sweep can spot tiles
        /// already in a row match and merge them into junctions; blasts from a swapped bomb or
        /// nuke, harvesters and dice taps follow. Dice counts drop on every call, so a repeated
        /// call on an unchanged board taps them again.
        /// </summary>
        public bool CheckMatch() {
            Tile t0, t1, t2, temp;
            Coin.ID c0, c1, c2;

            List<Tile> matchTiles = new List<Tile>();
            if (this.horizMatches.Count > 0) {
                horizMatches.Clear();
            }
            if (this.vertMatches.Count > 0) {
                vertMatches.Clear();
            }
            if (this.junctionMatches.Count > 0) {
                junctionMatches.Clear();
            }
            if (this.blastMatches.Count > 0) {
                blastMatches.Clear();
            }
            if (this.harvesting.Count > 0) {
                harvesting.Clear();
            }
            if (this.taps.Count > 0) {
                taps.Clear();
            }
            
            // horizontal match
            sweepCount++;
            // From tile 0, t0 steps down the first column and each row is scanned left to right in
            // overlapping triples t1, t2, temp; the fresh sweepCount makes collect marks from
            // earlier sweeps stale.
            t1 = t0 = tiles[0];
            // for t1 each tile row
            while (t1 != null) {
                t2 = t1.right;
                temp = t2.right;
                // for t2 each tile column on t1 row
                // ends when temp is null
                while (temp != null) {
                    c0 = t1.coin.id & Coin.matchMask;
                    c1 = t2.coin.id & Coin.matchMask;
                    c2 = temp.coin.id & Coin.matchMask;
                    // Coins match when each pair of masked ids shares a bit. Masked ids 01, 11 and
                    // 10 fail: the middle shares a bit with each side, but the outer two share
                    // none.
                    if (t1.locked == 0 && t2.locked == 0 && temp.locked == 0 && 
                        ((c0 & c1) != 0 && 
                         (c1 & c2) != 0 &&
                         (c2 & c0) != 0)) {
                        // all good, add sweep number to matching tiles
                        temp.collect = t2.collect = t1.collect = sweepCount;
                        // Only t1 is added here; t2 and temp join when the run ends. For A A A A
                        // B: triples 0-2 and 1-3 match and add tiles 0 and 1; triple 2-4 fails,
                        // adds 2 and goes on because tile 3 is stamped; at the row end tile 3 is
                        // added and tile 4 is not, giving the run 0 to 3.
                        matchTiles.Add(t1);
                    }
                    else {
                        // add tiles leading up to failure
                        if (t1.collect == sweepCount) {
                            matchTiles.Add(t1);
                        
                            // if this isn't a continuation of previous tile
                            // match is over
                            if (t2.collect != sweepCount) {
                                CreateMatch(matchTiles, Match.Dir.HORIZ);
                                matchTiles = new List<Tile>();
                            }
                        }
                    }

                    // last check in a row
                    if (temp.right == null) {
                        // if reached last column
                        // and both youngest tiles 
                        // are eligible
                        // add to list
                        if (t1.collect == sweepCount && 
                            t2.collect == sweepCount) {
                            matchTiles.Add(t2);
                            if (temp.collect == sweepCount) {
                                matchTiles.Add(temp);
                            }
                        }
                        // if atleast 3 matches
                        // submit to manager
                        if (matchTiles.Count > 2) {
                            CreateMatch(matchTiles, Match.Dir.HORIZ);
                            matchTiles = new List<Tile>();
                        }
                    }

                    // inc t2
                    t1 = t2;
                    t2 = t1.right;
                    // When temp was the last column, t2 moves onto it and temp becomes null,
                    // ending the row.
                    temp = t2.right;
                }
                // inc t1
                t1 = t0 = t0.down;
            }

            // vertical match
            sweepCount++;
            // The column sweep uses a new stamp, so row marks cannot extend column runs; crossings
            // are found through tile.match instead, which raises junction so CreateMatch merges
            // the runs.
            bool junction = false;
            // start from first row on first column
            t1 = t0 = tiles[0];
            // for t1 each tile column
            while (t1 != null) {
                t2 = t1.down;
                temp = t2.down;
                // for t2 each tile row on t1 column
                // ends at temp null
                while (temp != null) {
                    c0 = t1.coin.id & Coin.matchMask;
                    c1 = t2.coin.id & Coin.matchMask;
                    c2 = temp.coin.id & Coin.matchMask;
                    if (t1.locked == 0 && t2.locked == 0 && temp.locked == 0 && 
                        ((c0 & c1) != 0 && 
                         (c1 & c2) != 0 &&
                         (c2 & c0) != 0)) {
                        // all good, add sweep number to matching tiles
                        temp.collect = t2.collect = t1.collect = sweepCount;
                        matchTiles.Add(t1);
                        // A tile that already holds a match marks a crossing: it is flagged
                        // special and junction is raised for this run.
                        if (t1.match != null) {
                            t1.special = junction = true;
                        }
                    }
                    else {
                        // add tiles leading up to failure
                        if (t1.collect == sweepCount) {
                            matchTiles.Add(t1);
                            if (t1.match != null) {
                                t1.special = junction = true;
                            }

                            // if this isn't a continuation of previous tile
                            // match is over
                            if (t2.collect != sweepCount) {
                                CreateMatch(matchTiles, Match.Dir.VERT, junction);
                                matchTiles = new List<Tile>();
                                junction = false;
                            }
                        }
                    }

                    // last check in a column
                    if (temp.down == null) {
                        if (t1.collect == sweepCount && 
                            t2.collect == sweepCount) {
                            matchTiles.Add(t2);
                            if (t2.match != null) {
                                t2.special = junction = true;
                            }
                            if (temp.collect == sweepCount) {
                                matchTiles.Add(temp);
                                if (temp.match != null) {
                                    temp.special = junction = true;
                                }
                            }
                        }
                        if (matchTiles.Count > 2) {
                            CreateMatch(matchTiles, Match.Dir.VERT, junction);
                            matchTiles = new List<Tile>();
                            junction = false;
                        }
                    }

                    // inc t2
                    t1 = t2;
                    t2 = t1.down;
                    temp = t2.down;
                }
                // inc t1
                t1 = t0 = t0.right;
            }
            
            // if the swapped coin is glass
            // harvest it
            // if it is a bomb or nuke
            // blast from it

            #region GlassHarvest
            if ((coinSwap.b.id & Coin.ID.GLASS) != 0
                && (coinSwap.b.swapped)) {
                // The swapped glass coin sits on tiles[coinSwap.b.n], the tile it was swapped
                // onto.
                harvesting.Add(tiles[coinSwap.b.n]);
            }
            #endregion GlassHarvest
            #region SpecialBombs
            if ((coinSwap.b.id & (Coin.ID.BOMB | Coin.ID.NUKE)) != 0 
                && (coinSwap.b.swapped)) {
                sweepCount++;
                // Clearing swapped means the next CheckMatch does not blast from this coin again
                // unless something sets the flag once more.
                coinSwap.b.swapped = false;
                matchTiles = new List<Tile>();
                Player.Dir dir = Player.Dir.NONE;
                if ((coinSwap.b.id & Coin.ID.BOMB) != 0) {
                    // A bomb blasts away from its partner. y grows downward, since row = n /
                    // width, so a partner below (larger y) sends the blast UP and one to the left
                    // sends it RIGHT; with b at (2, 2) and a at (2, 3), dir is UP.
                    if (coinSwap.a.y > coinSwap.b.y) {
                        dir = Player.Dir.UP;
                    }
                    else if (coinSwap.a.x < coinSwap.b.x) {
                        dir = Player.Dir.RIGHT;
                    }
                    else if (coinSwap.a.y < coinSwap.b.y) {
                        dir = Player.Dir.DOWN;
                    }
                    else if (coinSwap.a.x > coinSwap.b.x) {
                        dir = Player.Dir.LEFT;
                    }

                    BlastMatchBranch(tiles[coinSwap.b.n], dir, matchTiles);
                }
                else if ((coinSwap.b.id & Coin.ID.NUKE) != 0) {
                    NukeMatch(tiles[coinSwap.b.n], matchTiles);
                }
                // All blasted tiles form a single BLAST match.
                blastMatches.Add(new Match(matchTiles, Match.Dir.BLAST));
            }
            #endregion SpecialBombs
            #region HarvestTiles
            // add any harvesters
            foreach (Tile t in harvesters) {
                // A harvester is collected only when it is unlocked, not part of a match and
                // holding a coin that can be harvested.
                if (t.locked == 0 && t.match == null && t.coin.canHarvest) {
                    harvesting.Add(t);
                }
            }
            #endregion HarvestTiles
            
            this.matches.Clear();
            if (horizMatches.Count > 0) {
                matches.AddRange(horizMatches);
            }
            if (vertMatches.Count > 0) {
                matches.AddRange(vertMatches);
            }
            if (junctionMatches.Count > 0) {
                matches.AddRange(junctionMatches);
            }
            if (blastMatches.Count > 0) {
                matches.AddRange(blastMatches);
            }
            
            #region TapDice
            if (matches.Count > 0 || harvesting.Count > 0) {
                // Keying by tile index means a die next to several removed tiles is tapped once
                // per call: a die with count 3 beside two matched tiles drops to 2, not 1. Only
                // straight neighbour links are checked, so taps never wrap across edges.
                Dictionary<int, Tile> dict = new Dictionary<int, Tile>();
                foreach (Match m in matches) {
                    foreach (Tile t in m.tiles) {
                        if (t.up != null && t.up.locked == 0 && t.up.coin != null && t.up.coin.canTap) {
                            dict[t.up.n]= t.up;
                        }
                        if (t.right != null && t.right.locked == 0 && t.right.coin != null && t.right.coin.canTap) {
                            dict[t.right.n] = t.right;
                        }
                        if (t.down != null && t.down.locked == 0 && t.down.coin != null && t.down.coin.canTap) {
                            dict[t.down.n] = t.down;
                        }
                        if (t.left != null && t.left.locked == 0 && t.left.coin != null && t.left.coin.canTap) {
                            dict[t.left.n] = t.left;
                        }
                    }
                }
                foreach (Tile t in harvesting) {
                    if (t.up != null && t.up.locked == 0 && t.up.coin != null && t.up.coin.canTap) {
                        dict[t.up.n] = t.up;
                    }
                    if (t.right != null && t.right.locked == 0 && t.right.coin != null && t.right.coin.canTap) {
                        dict[t.right.n] = t.right;
                    }
                    if (t.down != null && t.down.locked == 0 && t.down.coin != null && t.down.coin.canTap) {
                        dict[t.down.n] = t.down;
                    }
                    if (t.left != null && t.left.locked == 0 && t.left.coin != null && t.left.coin.canTap) {
                        dict[t.left.n] = t.left;
                    }
                }
                // A die at count 1 or less is harvested instead of lowered; these additions come
                // after the harvesting loop, so a harvested die does not tap its own neighbours in
                // this call.
                foreach (Tile t in dict.Values) {
                    if ((t.coin.id & Coin.ID.DIE) != 0) {
                        if (t.coin.count <= 1) {
                            harvesting.Add(t);
                        }
                        else {
                            t.coin.SetCount(t.coin.count - 1);
                            taps.Add(t);
                        }
                    }
                }
            }
            #endregion TapDice
            return matches.Count != 0 || harvesting.Count != 0;
        }

        /// <summary>
        /// Hands the results of the last CheckMatch to the caller's lists: each match resolves
        /// itself, every harvested tile is queued for respawn, pushable coins lose their cage and
        /// are listed in caged, and the tapped dice are appended. Returns false only when there
        /// were no matches and no harvests.
        /// </summary>
        public Boolean ResolveMatch(List<Tile> spawnTiles, List<Coin> specials, List<Coin> caged, List<Tile> tapped) {
            bool anyMatches = false;
            foreach (Match m in matches) {
                m.ResolveMatch(spawnTiles, specials, caged);
                anyMatches = true;
            }

            foreach (Tile t in harvesting) {
                spawnTiles.Add(t);
                if (t.coin.canPush) {
                    t.coin.RemoveCage();
                    caged.Add(t.coin);
                }
                anyMatches = true;
            }

            tapped.AddRange(taps);
            return anyMatches;
        }

        /// <summary>
        /// Files a finished run: a row goes straight into horizMatches, and a column run without
        /// crossings into vertMatches.
        /// </summary>
        private void CreateMatch(List<Tile> matchTiles, Match.Dir sweepDir, bool junction = false) {
            Match m;
            if (sweepDir == Match.Dir.HORIZ) {
                m = new Match(matchTiles, Match.Dir.HORIZ);
                horizMatches.Add(m);
            }
            else {
                if (junction) {

                    // Every distinct match already on the run's tiles is merged into the first one
                    // found, which also takes the column's tiles; each merged match leaves its
                    // list and the survivor is filed once as a JUNCTION. A column crossing rows H1
                    // and H2 keeps H1, appends H2's tiles to it and drops both from horizMatches.
                    List<Match> matches = matchTiles.Where(tile => tile.match != null)
                                                    .Select(tile => tile.match)
                                                    .Distinct().ToList();

                    m = matches[0];
                    m.addTiles(matchTiles);

                    foreach (Match match in matches) {
                        if (match.dir == Match.Dir.HORIZ) {
                            horizMatches.Remove(match);
                        }
                        else {
                            junctionMatches.Remove(match);
                        }
                        if (m != match) {
                            m.addTiles(match.tiles);
                        }
                    }
                    m.dir = Match.Dir.JUNCTION;
                    junctionMatches.Add(m);
                }
                else {
                    m = new Match(matchTiles, Match.Dir.VERT);
                    vertMatches.Add(m);
                }
            }
        }

        /// <summary>
        /// Walks from tile in dir over unlocked, blastable coins, adding each unmatched tile not
        /// yet stamped in this sweep; straight links end the walk at board edges. The tile that
        /// stops the walk is then examined: a bomb there is stamped, added and branches into the
        /// three directions that do not point back, or all four for NONE, and a nuke blasts its
        /// square while the walk continues past it. A bomb is expanded here only while unstamped,
        /// and it is stamped before branching.
        /// </summary>
        public void BlastMatchBranch(Tile tile, Player.Dir dir, List<Tile> matchTiles) {
            // first tile that returns false
            // means pop is possible
            while (tile != null && tile.locked == 0 && tile.coin != null && tile.coin.canBlast) {
                if (tile.match == null && tile.collect != sweepCount) {
                    tile.collect = sweepCount;
                    matchTiles.Add(tile);
                }
                if (dir == Player.Dir.UP) {
                    tile = tile.up;
                }
                else if (dir == Player.Dir.RIGHT) {
                    tile = tile.right;
                }
                else if (dir == Player.Dir.DOWN) {
                    tile = tile.down;
                }
                else if (dir == Player.Dir.LEFT) {
                    tile = tile.left;
                }
            }
            // no match and we havent blasted this tile before this sweep
            if (tile != null && tile.locked == 0 && tile.coin != null && tile.match == null && tile.collect != sweepCount) {
                if ((tile.coin.coinId & Coin.ID.BOMB) != 0) {  
                    // add block so we don't go down this path again
                    tile.collect = sweepCount;
                    matchTiles.Add(tile);
                    // go up, right & left if not coming from those sides
                    if (dir == Player.Dir.UP) {
                        if (tile.up != null) {
                            BlastMatchBranch(tile.up, Player.Dir.UP, matchTiles);
                        }
                        if (tile.right != null) {
                            BlastMatchBranch(tile.right, Player.Dir.RIGHT, matchTiles);
                        }
                        if (tile.left != null) {
                            BlastMatchBranch(tile.left, Player.Dir.LEFT, matchTiles);
                        }
                    }
                    // go up, right & down if not coming from those sides
                    else if (dir == Player.Dir.RIGHT) {
                        if (tile.up != null) {
                            BlastMatchBranch(tile.up, Player.Dir.UP, matchTiles);
                        }
                        if (tile.right != null) {
                            BlastMatchBranch(tile.right, Player.Dir.RIGHT, matchTiles);
                        }
                        if (tile.down != null) {
                            BlastMatchBranch(tile.down, Player.Dir.DOWN, matchTiles);
                        }
                    }
                    // go right, down & left if not coming from those sides
                    else if (dir == Player.Dir.DOWN) {
                        if (tile.down != null) {
                            BlastMatchBranch(tile.down, Player.Dir.DOWN, matchTiles);
                        }
                        if (tile.right != null) {
                            BlastMatchBranch(tile.right, Player.Dir.RIGHT, matchTiles);
                        }
                        if (tile.left != null) {
                            BlastMatchBranch(tile.left, Player.Dir.LEFT, matchTiles);
                        }                        
                    }
                    // go left, up and down if not coming from those sides
                    else if (dir == Player.Dir.LEFT) {
                        if (tile.up != null) {
                            BlastMatchBranch(tile.up, Player.Dir.UP, matchTiles);
                        }
                        if (tile.down != null) {
                            BlastMatchBranch(tile.down, Player.Dir.DOWN, matchTiles);
                        }
                        if (tile.left != null) {
                            BlastMatchBranch(tile.left, Player.Dir.LEFT, matchTiles);
                        }                        
                    }
                    // else empty, go in all directions
                    else if (dir == Player.Dir.NONE) {
                        if (tile.up != null) {
                            BlastMatchBranch(tile.up, Player.Dir.UP, matchTiles);
                        }
                        if (tile.right != null) {
                            BlastMatchBranch(tile.right, Player.Dir.RIGHT, matchTiles);
                        }
                        if (tile.down != null) {
                            BlastMatchBranch(tile.down, Player.Dir.DOWN, matchTiles);
                        }
                        if (tile.left != null) {
                            BlastMatchBranch(tile.left, Player.Dir.LEFT, matchTiles);
                        }
                    }
                }
                else if ((tile.coin.coinId & Coin.ID.NUKE) != 0) {
                    // NukeMatch stamps and adds this tile before scanning its square.
                    NukeMatch(tile, matchTiles);
                    // also nuke in the direction coming from
                    if (dir == Player.Dir.UP && tile.up != null) {
                        BlastMatchBranch(tile.up, dir, matchTiles);
                    }
                    if (dir == Player.Dir.RIGHT && tile.right != null) {
                        BlastMatchBranch(tile.right, dir, matchTiles);
                    }
                    if (dir == Player.Dir.DOWN && tile.down != null) {
                        BlastMatchBranch(tile.down, dir, matchTiles);
                    }
                    if (dir == Player.Dir.LEFT && tile.left != null) {
                        BlastMatchBranch(tile.left, dir, matchTiles);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps and adds tile, then scans the 5 by 5 square centred on it, clipped to the board.
        /// Blastable coins are added, an unstamped nuke recurses and an unstamped bomb branches all
        /// four ways, while a bomb already matched or stamped still blasts from its neighbours. At
        /// (0, 1) on a 4 by 3 board, x runs -2 to 2 and y -1 to 3, leaving 3 by 3 cells.
        /// </summary>
        public void NukeMatch(Tile tile, List<Tile> matchTiles) {
            tile.collect = sweepCount;
            matchTiles.Add(tile);
            int cx,cy;
            int ox = tile.x - 2;
            int oy = tile.y - 2;
            int mx = tile.x + 2;
            int my = tile.y + 2;
            for (cy = oy; cy <= my; cy++) {
                for (cx = ox; cx <= mx; cx++) {
                    if (cx >= 0 && cx < this.width && cy >= 0 && cy < this.height) {
                        // The centre was stamped before the scan, so it is not added a second
                        // time.
                        tile = tiles[cx+cy*this.width];
                        if (tile != null && tile.coin != null && tile.locked == 0) {
                            if (tile.match == null && tile.collect != sweepCount) {
                                if (tile.coin.canBlast) {
                                    tile.collect = sweepCount;
                                    matchTiles.Add(tile);
                                }
                                else if ((tile.coin.coinId & Coin.ID.NUKE) != 0) {
                                    NukeMatch(tile, matchTiles);
                                }
                                else if ((tile.coin.coinId & Coin.ID.BOMB) != 0) {
                                    BlastMatchBranch(tile, Player.Dir.NONE, matchTiles);
                                }
                            }
                            // is match we need to blast from the coin
                            else if ((tile.coin.coinId & Coin.ID.BOMB) != 0) {
                                if (tile.up != null) {
                                    BlastMatchBranch(tile.up, Player.Dir.UP, matchTiles);
                                }
                                if (tile.right != null) {
                                    BlastMatchBranch(tile.right, Player.Dir.RIGHT, matchTiles);
                                }
                                if (tile.down != null) {
                                    BlastMatchBranch(tile.down, Player.Dir.DOWN, matchTiles);
                                }
                                if (tile.left != null) {
                                    BlastMatchBranch(tile.left, Player.Dir.LEFT, matchTiles);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the tiles to refill after sources are emptied: each source plus every tile up
        /// its inlet chain, each chain tile listed once, sorted by descending index so lower rows
        /// come first. Width 4 with source 9: the walk adds 5 and 1, and the result is 9, 5, 1.
        /// </summary>
        public List<Tile> GetInletPaths(List<Tile> sources) {
            getInletCount++;
            List<Tile> paths = new List<Tile>();
            foreach (Tile s in sources) {
                // Sources are stamped first, so the chain walk skips them, including a source
                // lying above another, and they enter the list only through the AddRange.
                s.getCount = getInletCount;
            }
            foreach(Tile t in sources) {
                for (Tile c = t; c != null; c = c.inlet) {
                    if (c.getCount != getInletCount) {
                        paths.Add(c);
                        c.getCount = getInletCount;
                        }
                }
            }
            paths.AddRange(sources);
            paths = paths.OrderByDescending(x => x.n).ToList();
            return paths;
        }

        /// <summary>
        /// Concatenates the tiles of every match with the harvesting tiles from the last
        /// CheckMatch, without removing repeats.
        /// </summary>
        public List<Tile> GetMatchTiles() {
            List<Tile> spawnTiles = new List<Tile>();
            foreach (Match m in matches) {
                spawnTiles.AddRange(m.tiles);
            }
            if (harvesting.Count > 0) {
                spawnTiles.AddRange(harvesting);
            }
            return spawnTiles;
        }

        /// <summary>
        /// Empties each spawn tile, keeping its coin in a reserve stack, then passes over tiles
        /// until no pass waits: an empty tile pulls its inlet's coin down, waits when the inlet is
        /// also empty, and spawns from the reserve when it has no inlet. A column 0 to 2 with tiles
        /// 1 and 2 emptied, passed as 2, 1, 0: the first pass moves coin 0 to tile 1 and spawns on
        /// 0 while 2 waits; the second moves 1 to 2 and 0 to 1 and spawns on 0.
        /// </summary>
        public void DropCoins(List<Tile> tiles, List<Tile> spawnTiles) {
            Stack<Coin> spawnReserve = new Stack<Coin>();
            Coin c;
            foreach(Tile t in spawnTiles) {
                c = t.coin;
                c.SetSpawn();
                spawnReserve.Push(c);
                t.coin = null;
            }

            bool waiting = true;

            while (waiting) {
                waiting = false;
                foreach (Tile t in tiles) {
                    if (t.coin == null) {
                        if (t.inlet != null) {
                            if (t.inlet.coin != null) {
                                c = t.inlet.coin;
                                t.coin = c;
                                c.x = t.x;
                                c.y = t.y;
                                c.n = t.n;
                                t.inlet.coin = null;
                            }
                            else {
                                waiting = true;
                            }
                        }
                        else {
                            SpawnCoin(t, spawnReserve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets match and special on the tiles of the current matches; harvesting tiles are left
        /// as they are.
        /// </summary>
        public void ClearTileMatches() {
            foreach (Match m in matches) {
                foreach (Tile t in m.tiles) {
                    t.match = null;
                    t.special = false;
                }
            }
        }

        /// <summary>
        /// Ids of the coins in index order, skipping NONE, so the array can be shorter than coins.
        /// </summary>
        public Coin.ID[] CoinsToIdArray() {
            List<Coin.ID> idList = new List<Coin.ID>();
            for (int n = 0; n < coins.Length; n++) {
                if (coins[n].id != Coin.ID.NONE) {
                    idList.Add(coins[n].id);
                }
            }
            return idList.ToArray();
        }

        /// <summary>
        /// Joins the names of the coins on list with commas, looked up in Coin.idToString; an empty
        /// list gives an empty string.
        /// </summary>
        public static string MatchToString(List<Tile> list) {
            string text = String.Empty;
            foreach (Tile tile in list) {
                if (text != String.Empty) {
                    text += ",";
                }
                text += Coin.idToString[tile.coin.id];
            }
            return text;
        }
    }
}
