/*
 * Represents one board coin whose whole kind is packed into a flags ID: four low count bits, two
 * placeholder bits, six colours, and bits for kinds and add-ons. SetId is the central step. It
 * stores the id and derives matchable, canBlast, reward, canPush, count and the other booleans
 * from it; SetCoinId goes through it while swapping only the coinMask bits. INIT and PLAY
 * placeholders are resolved from a BoardData's pools when a coin is constructed with one. The
 * static tables convert ids to and from names and small integers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// The main item on the board that you swap,
    /// can be coloured item, gem, skull, or power coin
    /// </summary>
    public class Coin
	{
		/// <summary>
		/// Grid column, row and cell index. The constructor sets only x and y, and SetSpawn sets
		/// all three to -1.
		/// </summary>
		public int x,y,n;

        /// <summary>
        /// Unique for each coin constructed in this process, taken from the static indexCount,
        /// which is never reset here.
        /// </summary>
        public int index;

        /// <summary>
        /// Bits 0–3 hold a count of 0..15, PLAY and INIT are placeholders, bits 6–11 are the six
        /// colours, and the rest are kinds and add-ons. ALL is all six colour bits at once, so any
        /// test for a single colour bit also matches ALL.
        /// </summary>
        [Flags]
        public enum ID
        {
		    NONE = 0,
		    C0001 = 1 << 0,
            C0010 = 1 << 1,
            C0100 = 1 << 2,
            C1000 = 1 << 3,
            PLAY = 1 << 4,
            INIT = 1 << 5,
		    RED = 1 << 6,
            PINK = 1 << 7,
            YELLOW = 1 << 8,
            ORANGE = 1 << 9,
            CYAN = 1 << 10,
            BLUE = 1 << 11,	
            ALL = RED | PINK | YELLOW | ORANGE | CYAN | BLUE,
            PLAYER = 1 << 12,
            SKULL = 1 << 13,
            GEM = 1 << 14,
            BOMB = 1 << 15,
		    DEAD = 1 << 16,
            MARKER = 1 << 17,
            BLOCK = 1 << 18,
            LOCK = 1 << 19,
            CAGE = 1 << 20,
            SLOTS = 1 << 21,
            NUKE = 1 << 22,
            DIE = 1 << 23,
            GLASS = 1 << 24
	    }

		/// <summary>
		/// prevId is the id before the last SetId. coinId is id masked with coinMask, so RED | CAGE
		/// | C0001 gives RED.
		/// </summary>
		public ID id, coinId, prevId;

		public bool matchable;
		public bool canHarvest;
		public bool canBlast;
		public int matchFlag;

		public bool reward; // awards points/energy for being destroyed
		public bool canPush; // can be pushed into the board
		public bool isBlock; // pushed in when swiped in the matching colour
        public bool locking; // when matched, enables the lock
        public bool canTap; // can be destroyed by tapping
        public int count; // the count, from either a coin like player5, or a harvester

        public static int indexCount = 0;
        
        /// <summary>
        /// Bits that make a coin matchable; SKULL counts along with the colours.
        /// </summary>
        public static ID matchMask = ID.RED | ID.PINK | ID.YELLOW | ID.ORANGE | ID.CYAN | ID.BLUE | ID.SKULL;
        /// <summary>
        /// Kind bits that SetCoinId replaces. The count bits, MARKER, LOCK, CAGE and SLOTS lie
        /// outside this mask and are kept.
        /// </summary>
        public static ID coinMask = ID.PLAY | ID.INIT | ID.RED | ID.PINK | ID.YELLOW | ID.ORANGE | ID.CYAN | ID.BLUE | ID.PLAYER | ID.SKULL | ID.GEM | ID.BOMB | ID.DEAD | ID.BLOCK | ID.NUKE | ID.DIE | ID.GLASS;
        public static ID addOnMask = ID.MARKER | ID.LOCK | ID.CAGE;
        public static ID countMask = ID.C0001 | ID.C0010 | ID.C0100 | ID.C1000;
        /// <summary>
        /// Same colour order as idToInt values 0..5.
        /// </summary>
        public static ID[] slotsIds = new ID[]{
            ID.RED, ID.BLUE, ID.YELLOW, ID.CYAN, ID.PINK, ID.ORANGE
        };

        /// <summary>
        /// Eighteen entries: the six colours, then each colour again preceded by NONE, so 6 of the
        /// 18 are NONE.
        /// </summary>
        public static ID[] blockDropIds = new ID[]{
            ID.RED, ID.BLUE, ID.YELLOW, ID.CYAN, ID.PINK, ID.ORANGE,
            ID.NONE, ID.RED, ID.NONE, ID.BLUE, ID.NONE, ID.YELLOW, ID.NONE,  ID.CYAN, ID.NONE, ID.PINK, ID.NONE, ID.ORANGE
        };

        public CoinGfx gfx;

        public bool swapped;

        /// <summary>
        /// Keys must match ids exactly, so looking up a combination that is not listed, such as GEM
        /// | BOMB, throws KeyNotFoundException. NONE and DEAD both map to "dead".
        /// </summary>
        public static Dictionary<ID, string> idToString = new Dictionary<ID, string> { 
            { ID.NONE, "dead"},
		    { ID.DEAD, "dead"},
            { ID.ALL, "all"},
            { ID.GEM, "gem"},
            { ID.RED, "red"},
            { ID.BLUE, "blue"},
            { ID.YELLOW, "yellow"},
            { ID.CYAN, "cyan"},
            { ID.PINK, "pink"},
            { ID.ORANGE, "orange"},
            { ID.SKULL, "skull"},
            { ID.BOMB, "bomb"},
            { ID.PLAYER, "player"},
            { ID.NUKE, "nuke"},
            { ID.BLOCK, "block"},
            { ID.RED | ID.BLOCK, "block-red"},
            { ID.BLUE | ID.BLOCK, "block-blue"},
            { ID.YELLOW | ID.BLOCK, "block-yellow"},
            { ID.CYAN | ID.BLOCK, "block-cyan"},
            { ID.PINK | ID.BLOCK, "block-pink"},
            { ID.ORANGE | ID.BLOCK, "block-orange"},
            { ID.RED | ID.PINK | ID.YELLOW | ID.ORANGE | ID.CYAN | ID.BLUE | ID.BLOCK, "block-all"},
            { ID.DIE, "die" },
            { ID.MARKER, "marker" },
            { ID.CAGE, "cage" },
            { ID.LOCK | ID.CAGE, "lock-cage" },
            { ID.SLOTS, "slots" },
            { ID.PLAY, "coin-play" },
            { ID.INIT, "coin-init" },
            { ID.GLASS, "glass" },
        };
        /// <summary>
        /// Not a full inverse of idToString: "dead" yields DEAD, and "player" through "player5" all
        /// yield PLAYER without count bits, so a player's count is lost on the way back.
        /// </summary>
        public static Dictionary<string, ID> stringToId = new Dictionary<string, ID>
        {
            { "dead", ID.DEAD },
            { "all", ID.ALL },
            { "gem", ID.GEM },
            { "red", ID.RED },
            { "blue", ID.BLUE },
            { "yellow", ID.YELLOW },
            { "cyan", ID.CYAN },
            { "pink", ID.PINK },
            { "orange", ID.ORANGE },
            { "skull", ID.SKULL },
            { "bomb", ID.BOMB },
            { "nuke", ID.NUKE },
            { "player", ID.PLAYER },
            { "player0", ID.PLAYER },
            { "player1", ID.PLAYER },
            { "player2", ID.PLAYER },
            { "player3", ID.PLAYER },
            { "player4", ID.PLAYER },
            { "player5", ID.PLAYER },
            { "block", ID.BLOCK },
            { "block-red", ID.RED | ID.BLOCK },
            { "block-blue", ID.BLUE | ID.BLOCK },
            { "block-yellow", ID.YELLOW | ID.BLOCK },
            { "block-cyan", ID.CYAN | ID.BLOCK},
            { "block-pink", ID.PINK | ID.BLOCK },
            { "block-orange", ID.ORANGE | ID.BLOCK },
            { "block-all", ID.RED | ID.PINK | ID.YELLOW | ID.ORANGE | ID.CYAN | ID.BLUE | ID.BLOCK},
            { "die", ID.DIE },
            { "glass", ID.GLASS },
        };

        /// <summary>
        /// Colours map to 0..5 in slotsIds order, then ALL is 6, GEM 7, SKULL 8, BOMB 9 and NUKE
        /// 10; every other listed id maps to 0.
        /// </summary>
        public static Dictionary<ID, int> idToInt = new Dictionary<ID, int>
        {
            {ID.NONE, 0},
            {ID.DEAD, 0},
            {ID.RED, 0},
            {ID.BLUE, 1},
            {ID.YELLOW, 2},
            {ID.CYAN, 3},
            {ID.PINK, 4},
            {ID.ORANGE, 5},
            {ID.ALL, 6},
            {ID.GEM, 7},
            {ID.SKULL, 8},
            {ID.BOMB, 9},
            {ID.NUKE, 10},
            {ID.PLAYER, 0},
            {ID.BLOCK, 0}, 
            {ID.RED | ID.BLOCK, 0},
            {ID.BLUE | ID.BLOCK, 0},
            {ID.YELLOW | ID.BLOCK, 0},
            {ID.CYAN | ID.BLOCK, 0},
            {ID.PINK | ID.BLOCK, 0},
            {ID.ORANGE | ID.BLOCK, 0},
            { ID.RED | ID.PINK | ID.YELLOW | ID.ORANGE | ID.CYAN | ID.BLUE | ID.BLOCK, 0},
            {ID.DIE, 0},
            {ID.GLASS, 0},
        };

	    /// <summary>
	    /// With data, INIT or PLAY placeholders are resolved from its pools; without data, the id
	    /// is stored as given, placeholder bits included. n stays at 0.
	    /// </summary>
	    public Coin(int x, int y, ID id, BoardData data = null)
	    {			
		    this.x = x; this.y = y; 

            if(data != null)
            {
                InitCoinId(id, data);
            }
            else
            {
                SetId(id);
            }

            this.swapped = false;

            index = indexCount++;
	    }

        /// <summary>
        /// Marks the coin as off the board at (-1, -1). id is assigned directly, so coinId,
        /// matchable and the other derived fields keep their old values until the next SetId.
        /// </summary>
        public void SetSpawn()
        {
            x = y = n = -1;
            this.swapped = false;
            this.id = ID.NONE;
        }

        /// <summary>
        /// Keeps every bit outside coinMask and replaces the kind, so a RED | CAGE | C0010 coin
        /// given BOMB becomes BOMB | CAGE | C0010.
        /// </summary>
        public void SetCoinId(ID id)
		{
			ID others = this.id & ~coinMask;
			SetId(id | others);
		}

        /// <summary>
        /// INIT is checked first, so an id carrying both placeholders has only INIT replaced. The
        /// drawn id is OR'ed onto the remaining bits and may itself carry CAGE, as some GameInit
        /// pools do. PLAY draws from playIds[0] only.
        /// </summary>
        public void InitCoinId(ID id, BoardData data)
        {
            if((id & ID.INIT) != 0)
            {
                id = (id & ~ID.INIT) | data.initIds[XorRandom.GetInt(data.initIds.Length)];
            }
            else if((id & ID.PLAY) != 0)
            {
                id = (id & ~ID.PLAY) | data.playIds[0][XorRandom.GetInt(data.playIds[0].Length)];
            }
            SetId(id);
        }

		/// <summary>
		/// Recomputes every derived field from id alone, so any field changed directly elsewhere is
		/// overwritten here.
		/// </summary>
		public void SetId(ID id)
		{            
			this.prevId = this.id;
            this.id = id;
			this.matchable = (id & matchMask) != ID.NONE;
			this.canHarvest = (id & (ID.SKULL | ID.GEM)) != ID.NONE;
			this.canBlast = (id & (matchMask | ID.GEM | ID.SKULL | ID.GLASS)) != ID.NONE;
			// reward needs all six colours at once (the ALL coin), or BOMB or NUKE; a single
			// colour is not enough.
			this.reward = (id & ID.ALL) == ID.ALL || (id & (ID.BOMB | ID.NUKE)) != ID.NONE;
            this.isBlock = (id & ID.BLOCK) != ID.NONE;
            // Blocks always give a reward. A block with no colour bit, such as plain BLOCK, cannot
            // be blasted, while RED | BLOCK keeps canBlast through its colour.
            if(isBlock)
            {
                if((id & ID.ALL) == ID.NONE)
                {
                    this.canBlast = false;
                }
                this.reward = true;
            }
			this.coinId = id & coinMask;
            this.canPush = (id & (ID.BLOCK | ID.CAGE | ID.SLOTS | ID.DIE)) != ID.NONE;
            this.locking = (id & ID.LOCK) != ID.NONE;
            this.canTap = (id & ID.DIE) != ID.NONE;
            // The low four bits read as a number, so C0100 | C0001 gives 5.
            this.count = (int)(id & countMask);
		}

        /// <summary>
        /// Players are named by their count, or "player0" when dead is passed. Other coins are
        /// named through idToString on coinId, which throws for combinations not listed there.
        /// </summary>
        public string GetName(bool dead = false)
        {
            if((this.coinId & ID.PLAYER) != ID.NONE)
            {
                return "player" + (dead ? "0" : this.count.ToString());
            }
            return idToString[this.coinId];
        }

        /// <summary>
        /// Works from a raw id rather than from a coin. Exact add-on ids are matched first. Player
        /// and die names then get the count appended: PLAYER | C0010 | C0001 gives "player3" and
        /// DIE | C0100 | C0001 gives "die5". A coinId of NONE gives "dead".
        /// </summary>
        public static string GetNameFromId(ID id)
        {
            if(id == ID.MARKER) return "marker";
            if(id == ID.CAGE) return "cage";
            if(id == (ID.LOCK | ID.CAGE)) return "lock-cage";
            if(id == ID.SLOTS) return "slots";

            int count = (int)(id & countMask);
            ID coinId = id & coinMask;

            if((coinId & ID.PLAYER) != ID.NONE)
            {
                return "player" + count;
            }

            if((coinId & ID.DIE) != ID.NONE)
            {
                return "die" + count;
            }
            if(coinId == ID.NONE) return "dead";
            
            return idToString[coinId];
        }

        /// <summary>
        /// Turns the coin into a special based on the match: JUNCTION gives BOMB, exactly four
        /// tiles give ALL, and anything else, such as five in a line, gives NUKE. LOCK and CAGE are
        /// stripped directly on id first. For BLAST the method returns right after that, so
        /// locking, canPush and swapped are not updated.
        /// </summary>
        public void SetSpecial(Match match)
        {
            this.id &= ~(ID.LOCK | ID.CAGE);
            if(match.dir == Match.Dir.BLAST)
            {
                return;//no id change
            }
            else if(match.dir == Match.Dir.JUNCTION)
            {
                SetCoinId(ID.BOMB);
            }
            else if(match.tiles.Count == 4)
            {
                SetCoinId(ID.ALL);
            }
            else
            {
                SetCoinId(ID.NUKE);
            }
            this.swapped = false;
        }

        /// <summary>
        /// Strips LOCK and CAGE as SetSpecial does, then sets BOMB; the SetCoinId call recomputes
        /// the derived fields.
        /// </summary>
        public void SetBomb()
        {
            this.id &= ~(ID.LOCK | ID.CAGE);
            SetCoinId(ID.BOMB);
            this.swapped = false;
        }

        /// <summary>
        /// n must fit in 0..15, because larger values spill into PLAY, INIT and higher bits;
        /// SetCount(5) stores C0100 | C0001. Unlike SetId, this does not recompute the boolean
        /// fields.
        /// </summary>
        public void SetCount(int n)
        {
            this.count = n;
            this.id = (this.id & ~countMask) | (ID)this.count;
        }

        /// <summary>
        /// Goes through SetId, so locking and canPush are recomputed; RED | LOCK | CAGE becomes RED
        /// with both false.
        /// </summary>
        public void RemoveCage()
        {    
            SetId(id & ~(ID.LOCK | ID.CAGE));
        }

        /// <summary>
        /// Manhattan distance: from (1, 2) to (4, 0) it is 3 + 2 = 5.
        /// </summary>
        public int DistTo(Tile t)
        {
            return Math.Abs(t.x - this.x) + Math.Abs(t.y - this.y);
        }
        public int DistTo(Coin c)
        {
            return Math.Abs(c.x - this.x) + Math.Abs(c.y - this.y);
        }

        /// <summary>
        /// Uses idToString, so it throws for a coinId without an entry; a player coin gives
        /// "player(x,y)".
        /// </summary>
        public override string ToString()
        {
            return Coin.idToString[coinId] + "(" + x + "," + y + ")";
        }
	}
}
