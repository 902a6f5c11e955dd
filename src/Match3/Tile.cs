/*
 * One board cell: its coordinates, the coin on it, counters for locks, armour and deadly zones,
 * and links to its four neighbours. The locked and death fields are counts, so overlapping effects
 * stack and each UnDeath undoes one Death. GetID and SetId convert between those counts and the
 * serialised ID flags.
 */
namespace Match3
{
    public class Tile
    {
        /// <summary>
        /// Serialised flags. SetId turns each flag into a count of 1, and GetID reports any count
        /// above zero.
        /// </summary>
        [System.Flags]
        [System.Xml.Serialization.XmlType("TileID")]
        public enum ID
        {
            NONE = 0,
            LOCKED = 1 << 0,
            ARMOUR = 1 << 1,
            HARVESTER = 1 << 2
        }

        public int x;
        public int y;
        public int n;
        public int index;
        public Coin coin;
        public int collect;
        public bool harvester;
        public int armour;
        public int locked;
        public int animating;
        public int getCount;
        public int death;
        public Tile up;
        public Tile right;
        public Tile left;
        public Tile down;
        public Tile wrapUp;
        public Tile wrapRight;
        public Tile wrapLeft;
        public Tile wrapDown;
        public Tile inlet;
        public Match match;
        public bool special;
        public TileGfx gfx;

        /// <summary>
        /// Shared by all tiles, so index keeps rising over every Tile ever built, across boards.
        /// </summary>
        public static int indexCount;

        public Tile( int x, int y, ID id )
        {
            this.x = x;
            this.y = y;
            harvester = false;
            locked = 0;
            death = 0;
            animating = 0;
            collect = 0;
            armour = 0;
            getCount = 0;

            index = indexCount++;

            SetId( id );
        }

        public ID GetID()
        {
            ID id = ID.NONE;

            if( locked > 0 ) id |= ID.LOCKED;
            if( armour > 0 ) id |= ID.ARMOUR;
            if( harvester ) id |= ID.HARVESTER;

            return id;
        }

        public void SetId( ID id )
        {
            if(( id & ID.LOCKED ) == ID.LOCKED) locked = 1;
            else locked = 0;
            if(( id & ID.ARMOUR ) == ID.ARMOUR) armour = 1;
            else armour = 0;
            if(( id & ID.HARVESTER ) == ID.HARVESTER) harvester = true;
            else harvester = false;
        }

        /// <summary>
        /// Marks this tile and each existing orthogonal neighbour as deadly and locked. Counts
        /// stack: if adjacent tiles A and B each call Death, both end with death 2 and locked 2.
        /// </summary>
        public void Death()
        {
            locked++;
            death++;

            if( up != null ) { up.death++; up.locked++; }
            if( right != null ) { right.death++; right.locked++; }
            if( down != null ) { down.death++; down.locked++; }
            if( left != null ) { left.death++; left.locked++; }
        }

        /// <summary>
        /// Must mirror an earlier Death on the same tile, with the same neighbours, to bring the
        /// counts back down.
        /// </summary>
        public void UnDeath()
        {
            locked--;
            death--;

            if( up != null ) { up.death--; up.locked--; }
            if( right != null ) { right.death--; right.locked--; }
            if( down != null ) { down.death--; down.locked--; }
            if( left != null ) { left.death--; left.locked--; }
        }

        public override string ToString()
        {
            string str = string.Empty;

            if( locked > 0 ) str += "locked ";
            if( armour > 0 ) str += "armour ";
            if( harvester ) str += "harvester ";

            str += "(" + x + "," + y + ")";

            return str;
        }
    }
}
