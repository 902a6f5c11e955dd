/*
 * Holds a match-3 board as flat row-major arrays of coin ids, tile ids and player cell indices,
 * together with the settings that generate it: size, objective flags, coin pools and energy. The
 * full constructor clamps the size and calls Init, which fills every cell with the INIT
 * placeholder and marks the bottom row as harvesters; the static *Init methods are presets built
 * on that constructor. State moves between this data and a live Board through SaveStateFromBoard
 * and LoadStateToBoard, and between snapshots through CopyState, DeepCopy and LoadState. The
 * object is saved as JSON in PlayerPrefs or as XML files, and BoardDataBundle wraps a list of
 * boards for XML.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace Match3
{    
    /// <summary>
    /// Serializable so JsonUtility can write its public fields; XmlSerializer also reads and writes
    /// the public fields.
    /// </summary>
    [Serializable]
	public class BoardData
	{
		// board info
		public int width;
        public int height;
		/// <summary>
		/// Cell count. It is width * height after the full constructor or Resize, but the
		/// state-only constructor takes it from tiles.Length and leaves width and height at zero.
		/// </summary>
		public int length;
		/// <summary>
		/// Bit flags, so a board combines objectives with |. For example, GameInit uses TIME_ENERGY
		/// | POKER | SCORE = 32 + 64 + 1 = 97.
		/// </summary>
		[Flags]
		public enum Objective
		{
			NONE		= 0, // no objective, just play random boards, used for menu effect 
            SCORE		= 1, // get points/stars from making matches
			GEMS 		= 2, // collect gems to progress
            MARKERS 	= 4, // collect coins with markers above them to progress
			ARMOUR 		= 8, // destroy all armour on tiles
			LOCK_TILES 	= 16, // only allow swaps and harvest on tiles that are locked
			TIME_ENERGY = 32, // swaps cost time energy that is lost at an unstoppable rate
            POKER		= 64, // use poker hands for scoring and energy 
            POKER_RANK	= 128, // update the minimum poker rank required to gain energy
            FREE_PLAY 	= 256, // free play until time energy runs out, spawn markers to build a score
			SKULLS 		= 512, // allow skulls to be generated from overload and bought from the store
            NO_SPAWN 	= 1024, // coins won't spawn until a match is made
            HANGING 	= 2048,
		}
		public Objective objective;

		// state
		public Coin.ID[] initIds;
        /// <summary>
        /// Pools of coin ids; Coin.InitCoinId draws PLAY placeholders from entry 0 only.
        /// </summary>
        public List<Coin.ID[]> playIds;
		/// <summary>
		/// Starting cell indices for players. Init creates players with a single slot, so only
		/// initPlayers[0] is copied there.
		/// </summary>
		public int[] initPlayers;		
		/// <summary>
		/// True for boards built from settings, false for state-only snapshots made by the
		/// three-array constructor.
		/// </summary>
		public bool initialiser;
		public int energy;
		public int playRestart;
		public int label;

		
		/// <summary>
		/// Per-cell coin ids indexed n = x + y * width, so cells with y = height - 1 form the row
		/// that Init marks as harvesters.
		/// </summary>
		public Coin.ID[] coins;
		public Tile.ID[] tiles;
		/// <summary>
		/// Cell index of each player's coin within coins and tiles.
		/// </summary>
		public int[] players;

		public int spawnCount;
		public int spawnCycles;
        public int playIndex;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; it runs no Init, so every
        /// field comes only from the serialized data.
        /// </summary>
        public BoardData()
        {

        }
        
        public BoardData(int width, int height, Objective objective,
			Coin.ID[] initIds, List<Coin.ID[]> playIds, int[] initPlayers,
			int energy = 0
		)
		{
			// Sizes below 3 are raised to 3, so a request for (2, 5) becomes a 3x5 board of length
			// 15.
			if(width < 3) width = 3;
			if(height < 3) height = 3;

			this.width = width;
			this.height = height;
			this.length = width * height;
			this.objective = objective;
			this.initIds = initIds;
			this.playIds = playIds;
			this.initPlayers = initPlayers;
			this.energy = energy;
			this.initialiser = true;
            this.spawnCycles = 1;

            // Init reads width, height, length and initPlayers, so it must run after they are
            // assigned.
            Init();
		}

        /// <summary>
        /// Wraps the given arrays without copying them and leaves width, height and the settings at
        /// their defaults; CopyState and DeepCopy pass clones in.
        /// </summary>
        public BoardData(Coin.ID[] coins, Tile.ID[] tiles, int[] players)
        {
            this.coins = coins;
            this.tiles = tiles;
            this.players = players;
            this.length = tiles.Length;
            this.initialiser = false;
        }

        public void Init()
        {
            // The fresh arrays start at NONE, so the loop below turns every coin into INIT, a
            // placeholder that Coin.InitCoinId later swaps for a random id from initIds.
            coins = new Coin.ID[length];
            tiles = new Tile.ID[length];
            players = new int[1];
            Coin.ID id;
            for(int i = 0; i < length; i++)
            {
                id = coins[i];
                if(id == Coin.ID.NONE)
                {
                    coins[i] = Coin.ID.INIT;
                }
                // i / width is the row. With width 7 and height 7, cells 42..48 satisfy i / 7 == 6
                // and get HARVESTER OR'ed onto their tile.
                if(i / width == height - 1)
                {
                    tiles[i] = tiles[i] | Tile.ID.HARVESTER;
                }
            }
            // Copies initPlayers[0] into the single slot; an empty initPlayers makes this index
            // out of range.
            for(int i = 0; i < players.Length; i++){ players[i] = initPlayers[i]; }
        }

        /// <summary>
        /// Adds ARMOUR to every tile and keeps the tile's other bits, such as the bottom-row
        /// HARVESTER.
        /// </summary>
        public void ArmourTiles()
        {
            for(int i = 0; i < length; i++)
            {
                tiles[i] = tiles[i] | Tile.ID.ARMOUR;
            }
        }

        /// <summary>
        /// Adds MARKER to every coin without the PLAYER bit and keeps that coin's existing bits.
        /// </summary>
        public void MarkerCoins()
        {
            for(int i = 0; i < length; i++)
            {
                if((coins[i] & Coin.ID.PLAYER) == 0) coins[i] = coins[i] | Coin.ID.MARKER;
            }
        }

        /// <summary>
        /// Clones the three state arrays into a state-only BoardData. Its width and height are
        /// zero, so it is meant for LoadState rather than Resize.
        /// </summary>
        public BoardData CopyState()
        {
            return new BoardData(
                (Coin.ID[])coins.Clone(),
                (Tile.ID[])tiles.Clone(),
                (int[])players.Clone()
            );
        }

        /// <summary>
        /// Clones the state arrays and copies every other field. initIds, playIds and initPlayers
        /// are copied as references, so the copy shares those arrays with this board.
        /// </summary>
        public BoardData DeepCopy()
        {
            return new BoardData(
                (Coin.ID[])coins.Clone(),
                (Tile.ID[])tiles.Clone(),
                (int[])players.Clone()
            ){
                label = label,
                width = width,
                height =height,
                length = length,
                objective = objective,
                initIds = initIds,
                playIds = playIds,
                initPlayers = initPlayers,
                energy = energy,
                initialiser = initialiser,
                spawnCount = spawnCount,
                spawnCycles = spawnCycles,
                playIndex = playIndex
            };
        }

        /// <summary>
        /// Takes the snapshot's arrays by reference, not by copy, so later edits to this board also
        /// change the snapshot.
        /// </summary>
        public void LoadState(BoardData state)
        {
            coins = state.coins;
            tiles = state.tiles;
            players = state.players;
        }

        /// <summary>
        /// Writes ids over coins position by position. If ids is shorter, the remaining cells
        /// become NONE; if it is longer, the extra entries are ignored. For example, 3 ids on a
        /// 9-cell board fill cells 0..2 and clear cells 3..8.
        /// </summary>
        public void IdArrayToCoins(Coin.ID[] ids)
        {
            for(int i = 0; i < coins.Length; i++)
            {
                if(i < ids.Length)
                {
                    coins[i] = ids[i];
                }
                else
                {
                    coins[i] = Coin.ID.NONE;
                }
            }
        }

		/// <summary>
		/// Default editor board: TIME_ENERGY | SCORE, four colours for both the initial fill and
		/// the single play pool, and 7 energy. Three player positions are given (the left end,
		/// right end and middle of row 0), but Init keeps only the first.
		/// </summary>
		public static BoardData EditorInit(int width, int height, int startX, int startY)
		{
			BoardData.Objective obj = BoardData.Objective.TIME_ENERGY | BoardData.Objective.SCORE;
			Coin.ID[] initIds = new Coin.ID[] 
			{
				Coin.ID.RED,
				Coin.ID.BLUE,
				Coin.ID.ORANGE,
				Coin.ID.YELLOW,
			};
			List<Coin.ID[]> playIds = new List<Coin.ID[]>() { new Coin.ID[] { Coin.ID.RED, Coin.ID.BLUE, Coin.ID.ORANGE, Coin.ID.YELLOW } };
			int[] initPlayers = new int[] { 0, width -1, width /2 };

			int energy = 7;
			return new BoardData(width, height, obj, initIds, playIds, initPlayers, energy);
		}

        /// <summary>
        /// 3x3 board with three colours and one player at 3 * 3 - (3 / 2 + 1) = 9 - 2 = 7, which is
        /// x = 1, y = 2, the middle of the bottom row.
        /// </summary>
        public static BoardData TutorialInit()
        {
            List<Coin.ID> initial = new List<Coin.ID>()
            {
                Coin.ID.RED,
                Coin.ID.BLUE,
                Coin.ID.YELLOW
            };

            List<Coin.ID[]> play = new List<Coin.ID[]>()
            {
                new Coin.ID[]{Coin.ID.RED, Coin.ID.BLUE, Coin.ID.YELLOW}
            };
            int energy = 6;
            int w = 3;
            int h = 3;
            int[] players = new int[] { h * w - (w/2 +1)};
            BoardData.Objective obj = BoardData.Objective.NONE;
            obj |= BoardData.Objective.TIME_ENERGY;
            obj |= BoardData.Objective.SCORE;

            return new BoardData(w, h, obj, initial.ToArray(), play, players, energy);
        }

        /// <summary>
        /// 7x7 board with POKER on top of TIME_ENERGY and SCORE. The player starts at 49 - (7 / 2 +
        /// 1) = 45, which is x = 3, y = 6, the middle of the bottom row. playIds holds 16 pools,
        /// numbered 0–15 in the trailing comments. Some add GEM, SKULL, ORANGE, DIE or GLASS, and
        /// some have CAGE OR'ed onto a colour so that coins drawn from them arrive caged. Pool 14
        /// lists each colour twice beside one DIE, so DIE fills 1 of its 13 slots.
        /// </summary>
        public static BoardData GameInit()
        {            
            List<Coin.ID> initIds = new List<Coin.ID>()
            {
                Coin.ID.RED,
                Coin.ID.BLUE,
                Coin.ID.YELLOW,
                Coin.ID.CYAN
            };

            List<Coin.ID[]> playIds = new List<Coin.ID[]>()
            {
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN },   //0
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.GEM},      //1
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK },   //2
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.SKULL },  //3
                new Coin.ID[] { Coin.ID.RED | Coin.ID.CAGE,  Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK },   //4
                new Coin.ID[] { Coin.ID.RED | Coin.ID.CAGE,  Coin.ID.BLUE | Coin.ID.CAGE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK },   //5
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.GEM },      //6
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.GEM | Coin.ID.CAGE },    //7
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE },   //8
                new Coin.ID[] { Coin.ID.RED | Coin.ID.CAGE,  Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE },   //9
                new Coin.ID[] { Coin.ID.RED | Coin.ID.CAGE,  Coin.ID.BLUE | Coin.ID.CAGE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE },   //10
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE, Coin.ID.GEM },      //11
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE, Coin.ID.GEM | Coin.ID.CAGE },    //12
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE, Coin.ID.SKULL },      //13
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE,   Coin.ID.RED,
                           Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE,   Coin.ID.DIE},      //14
                new Coin.ID[] { Coin.ID.RED,    Coin.ID.BLUE,   Coin.ID.YELLOW, Coin.ID.CYAN, Coin.ID.PINK, Coin.ID.ORANGE, Coin.ID.GLASS},      //15
            };

            int width = 7;
            int height = 7;
            int energy = 6;
            int playRestart = 8;

            BoardData.Objective obj = BoardData.Objective.NONE;
            obj |= BoardData.Objective.TIME_ENERGY;
            obj |= BoardData.Objective.POKER;
            obj |= BoardData.Objective.SCORE;

            BoardData data = new BoardData(width, height, obj, initIds.ToArray(), playIds, new int[]{ height*width - (width/2+1)}, energy);
            // playRestart is not a constructor parameter, so it is set on the result afterwards.
            data.playRestart = playRestart;            
            return data;
        }

        /// <summary>
        /// Rebuilds all three arrays from the live board: each tile's coin id, each tile's GetID(),
        /// and each player coin's cell index n. The arrays are new, so snapshots taken earlier are
        /// not affected.
        /// </summary>
        public void SaveStateFromBoard(Board board)
        {
            coins = board.tiles.Select(x => x.coin.id).ToArray();
            tiles = board.tiles.Select(x => x.GetID()).ToArray();
            players = board.players.Select(x => x.coin.n).ToArray();
        }

        /// <summary>
        /// Reverses SaveStateFromBoard. For each of the length cells it pairs board.coins[i] with
        /// board.tiles[i], moves the coin to that tile's x, y and n, applies the stored ids, and
        /// clears the tile's match and death. The board needs at least length coins and tiles, and
        /// players needs at least board.players.Count entries.
        /// </summary>
        public void LoadStateToBoard(Board board)
        {
            Coin coin;
            Tile tile;
            for(int i = 0; i < length; i++)
            {
                coin = board.coins[i];
                tile = board.tiles[i];
                tile.coin = coin;
                coin.x = tile.x; coin.y = tile.y; coin.n = tile.n;
                coin.SetId(coins[i]);
                tile.SetId(tiles[i]);
                tile.match = null;
                tile.death = 0;
            }
            for(int i = 0; i < board.players.Count; i++)
            {
                board.players[i].coin = board.tiles[players[i]].coin;
                // SetId replaces the whole id, so the stored colour, count and add-on bits on that
                // cell are dropped and the player coin starts with a count of 0.
                board.players[i].coin.SetId(Coin.ID.PLAYER);
            }
        }

        /// <summary>
        /// Builds new arrays in which new cell (x, y) takes old cell (x + offsetX, y + offsetY). A
        /// positive offset crops the left or top edge, and a negative one adds empty columns or
        /// rows there. For example, resizing 7x7 to 5x7 with offsetX = 1 keeps old columns 1..5.
        /// Sizes below 3 become 3.
        /// </summary>
        public void Resize(int newWidth, int newHeight, int offsetX = 0, int offsetY = 0)
        {
            if(newWidth < 3) newWidth = 3;
            if(newHeight < 3) newHeight = 3;

            int newLength = newWidth * newHeight;
            Coin.ID[] newCoins = new Coin.ID[newLength];
            Tile.ID[] newTiles = new Tile.ID[newLength];

            int x, y, n;
            for(y = 0; y < newHeight; y++)
            {
                for(x = 0; x < newWidth; x++)
                {
                    n = x + y * newWidth;
                    // The old cell shifted by the offset, taken only when its column and row lie
                    // inside the old board; every other cell is NONE.
                    int i = (x+offsetX) + ((y+offsetY) * width);

                    if(x+offsetX >= 0 && x+offsetX < width && y+offsetY >= 0 && y+offsetY < height)
                    {
                        newCoins[n] = coins[i];
                        newTiles[n] = tiles[i];
                    }
                    else
                    {
                        newCoins[n] = Coin.ID.NONE;
                        newTiles[n] = Tile.ID.NONE;
                    }
                }
            }

            // Records cells already given to a player so that no two players share a cell.
            Dictionary<int, bool> check = new Dictionary<int, bool>();
            // preserve player positions where possible
            for(int i = 0; i < players.Length; i++)
            {
                n = players[i];
                // Moves each player by the opposite of the offset. Old cell 45 on width 7 is (3,
                // 6); with offsetX = 1 it becomes (2, 6), is clamped into the new bounds, and
                // gives n = 2 + 6 * 5 = 32 on width 5.
                x = (n % width) - offsetX;
                y = (n / width) - offsetY;
                if(x < 0) x = 0;
                if(y < 0) y = 0;
                if(x >= newWidth) x = newWidth -1;
                if(y >= newHeight) y = newHeight -1;

                n = x + (y * newWidth);
                // If the cell is already taken, earlier indices are tried, wrapping from 0 to
                // newLength - 1; a second player landing on 32 goes to 31. This requires fewer
                // players than cells.
                if(n >= newLength) n = newLength-1;

                while(check.ContainsKey(n)) n = (n + newLength - 1) % newLength;

                players[i] = n;
                check[n] = true;
            }

            // The fields are replaced only after both loops, because the player mapping above
            // still reads the old width.
            width = newWidth;
            height = newHeight;
            length = newLength;
            coins = newCoins;
            tiles = newTiles;
        }

        /// <summary>
        /// Refreshes the state arrays from the board first, then stores the whole BoardData as JSON
        /// under the PlayerPrefs key "boardData", replacing any earlier save.
        /// </summary>
        public static void SaveToPrefs(Board board)
        {
            board.data.SaveStateFromBoard(board);

            string json = JsonUtility.ToJson(board.data);
            PlayerPrefs.SetString("boardData", json);
        }

        /// <summary>
        /// Returns null when nothing is stored; the result is data only and is not applied to a
        /// board.
        /// </summary>
        public static BoardData LoadFromPrefs()
        {
            string json = PlayerPrefs.GetString("boardData", string.Empty);
            if(json.Length > 0)
            {
                return JsonUtility.FromJson<BoardData>(json);
            }
            return null;
        }

        /// <summary>
        /// Does the same refresh as SaveToPrefs, then writes XML to filename.xml relative to the
        /// working directory; FileMode.Create overwrites an existing file.
        /// </summary>
        public static void SaveToFile(Board board)
        {
            board.data.SaveStateFromBoard(board);

            XmlSerializer serializer = new XmlSerializer(board.data.GetType());
            using(Stream stream = System.IO.File.Open("filename.xml", FileMode.Create))
            {
                serializer.Serialize(stream, board.data);
            }
        }

        /// <summary>
        /// Replaces board.data with the XML in filename.xml, read with DTD processing prohibited
        /// and no resolver. The order matters: the board is re-initialised from the new data before
        /// LoadStateToBoard writes coins, tiles and players into it. A missing file makes File.Open
        /// throw before board.data changes.
        /// </summary>
        public static void LoadFromFile(Board board)
        {            
            XmlSerializer serializer = new XmlSerializer(typeof(BoardData));
            using(System.IO.Stream stream = System.IO.File.Open("filename.xml", FileMode.Open))
            using(XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                board.data = (BoardData)serializer.Deserialize(reader);
            }
            board.Init(false);
            board.data.LoadStateToBoard(board);
        }

        /// <summary>
        /// Writes the list as one BoardDataBundle to bundle.xml, overwriting the file; an empty
        /// list returns without touching it.
        /// </summary>
        public static void SaveLevelBundle(List<BoardData> levels)
        {
            if(levels.Count == 0) return;

            BoardDataBundle bundle = new BoardDataBundle(levels);
            XmlSerializer serializer = new XmlSerializer(bundle.GetType());
            using(Stream stream = System.IO.File.Open("bundle.xml", FileMode.Create))
            {
                serializer.Serialize(stream, bundle);
            }
        }
    }

    /// <summary>
    /// XML wrapper for a list of boards: a BoardDataBundle root, a list element, and one BoardData
    /// element per board. XmlSerializer uses the parameterless constructor when reading.
    /// </summary>
    [Serializable]
    [XmlRoot("BoardDataBundle")]
    public class BoardDataBundle
    {
        [XmlArray("list")]
        [XmlArrayItem(typeof(BoardData), ElementName="BoardData")]
        public List<BoardData> list;

        public BoardDataBundle()
        {

        }
        public BoardDataBundle(List<BoardData> list)
        {
            this.list = list;
        }
    }
}
