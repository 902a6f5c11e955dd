/*
 * Groups the tiles of one found match, tags each tile with it, and records which special coin
 * kind, if any, the group carries. ResolveMatch then splits the tiles three ways: at most one coin
 * is upgraded to a special, pushable coins are collected as caged, and the rest are listed as
 * empty tiles to refill. It also clears each tile's special and match fields, so the next match
 * search starts clean. addTiles merges extra tiles into an existing match.
 */
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
    public class Match
    {
        public enum Dir { HORIZ, VERT, JUNCTION, BLAST };
        public Dir dir;
        public List<Tile> tiles;
        /// <summary>
        /// Kind of coin this match carries, with the PLAYER flag stripped; set once in the
        /// constructor.
        /// </summary>
        public Coin.ID coinId;

        public Match(List<Tile> tiles, Dir dir)
        {
            this.tiles = tiles;
            this.dir = dir;

            tiles.ForEach(x => x.match = this);

            coinId = Coin.ID.NONE;

            foreach(Tile tile in tiles)
            {
                // The PLAYER flag is masked off so a player's coin counts as its plain kind. The
                // first tile's kind is kept unless a later NUKE, BOMB or ALL coin turns up, which
                // wins and ends the scan; e.g. tiles (red, BOMB, red) give BOMB.
                Coin.ID id = tile.coin.coinId & ~( Coin.ID.PLAYER );

                if( coinId == Coin.ID.NONE ) coinId = id;

                if( id == Coin.ID.NUKE )
                {
                    coinId = Coin.ID.NUKE;
                    break;
                } else
                if( id == Coin.ID.BOMB )
                {
                    coinId = Coin.ID.BOMB;
                    break;
                } else
                if( id == Coin.ID.ALL )
                {
                    coinId = Coin.ID.ALL;
                    break;
                }
            }
        }

        public void ResolveMatch(List<Tile> spawnTiles,
                                 List<Coin> specials,
                                 List<Coin> caged)
        {
            // Only straight lines of four or more make a special; JUNCTION and BLAST groups go
            // straight to the split below.
            if( tiles.Count > 3 &&
                ( dir == Match.Dir.HORIZ || dir == Match.Dir.VERT ) )
            {
                Coin coin;
                int normalIndex = -1;
                int swappedIndex = -1;
                // The scan starts just past a random index and wraps around. When several tiles
                // qualify, the last one visited is the one picked, so the choice varies; e.g. with
                // 4 tiles and a random 2, the visit order is 3, 0, 1, 2.
                int last = XorRandom.GetInt( tiles.Count );

                for( int n = 0; n < tiles.Count; n++ )
                {
                    last++;
                    if( last >= tiles.Count ) last = 0;

                    coin = tiles[ last ].coin;

                    // A swapped coin is recorded separately and is preferred below. Reward coins
                    // are never chosen.
                    if( coin.swapped && !coin.reward )
                    {
                        swappedIndex = last;
                        continue;
                    }

                    if( !coin.reward )
                    {
                        normalIndex = last;
                        continue;
                    }
                }

                if( swappedIndex > -1 )
                {
                    tiles[ swappedIndex ].special = true;
                } else
                if( normalIndex > -1 )
                {
                    tiles[ normalIndex ].special = true;
                }
            }

            bool foundGem = false;

            foreach( Tile tile in tiles )
            {
                // Only the first tile flagged special becomes one, even if more tiles carry the
                // flag.
                if( tile.special && !foundGem )
                {
                    if( tile.coin.canPush ) caged.Add( tile.coin );

                    specials.Add( tile.coin );
                    tile.coin.SetSpecial( this );

                    foundGem = true;
                }
                else
                if( tile.coin.canPush )
                {
                    // Pushable coins that are not blocks lose their cage. Every pushable coin goes
                    // to caged instead of being refilled.
                    if( !tile.coin.isBlock ) tile.coin.RemoveCage();

                    caged.Add( tile.coin );
                }
                else
                {
                    spawnTiles.Add( tile );
                }

                // Both fields are reset on every tile, so these tiles are free for the next match
                // check.
                tile.special = false;

                tile.match = null;
            }
        }

        public void addTiles( List<Tile> list )
        {
            list.ForEach( ( tile ) => tile.match = this );

            // Duplicates collapse to one entry per tile n, and this match's existing tiles
            // overwrite the same n. The incoming list must not repeat an n, because ToDictionary
            // throws on duplicate keys.
            Dictionary<int,Tile> dict = list.ToDictionary( ( tile ) => tile.n );

            foreach( Tile tile in tiles ) dict[ tile.n ] = tile;

            tiles = dict.Values.ToList();
        }

        public override string ToString()
        {
            string str;

            switch( dir )
            {
                case Dir.HORIZ: str = "H("; break;
                case Dir.VERT: str = "V("; break;
                case Dir.JUNCTION: str = "J("; break;
                case Dir.BLAST: str = "B("; break;
                default: str = "?("; break;
            }

            foreach( Tile tile in tiles )
            {
                // The prefix is two characters, so a longer string means an entry is already
                // written and needs a comma first; e.g. H(a,b).
                if( str.Length > 2 ) str += ",";
                str += ( tile.coin != null ? ( tile.coin.ToString() ) : ( "empty" ) );
            }

            str += ")";

            return str;
        }
    }
}
