/*
 * Moves one player's coin around the board. Move swaps it with a free neighbour, or asks the board
 * to wrap a pushable neighbour's coins, and records the swapped tile in swapLock. The other
 * members answer questions without changing the board: which tile lies in a direction, a random
 * open neighbour, and whether any move is possible. A neighbour is open when it exists, its locked
 * count is zero and its coin is not locking.
 */
using System.Collections.Generic;

namespace Match3
{
    public class Player
    {
        /// <summary>
        /// Flags, so several held keys can combine into one value. Move only acts on a single
        /// direction.
        /// </summary>
        [System.Flags]
        public enum Dir { NONE = 0, UP = 1 << 0, RIGHT = 1 << 1, DOWN  = 1 << 2, LEFT  = 1 << 3 }

        public static List<Dir> DIRS = new List<Dir>() { Dir.UP, Dir.RIGHT, Dir.DOWN, Dir.LEFT  };
        /// <summary>
        /// Order in which the path search tries directions from each node.
        /// </summary>
        public static List<Dir> AI_DIRS = new List<Dir>() { Dir.DOWN, Dir.RIGHT, Dir.LEFT, Dir.UP };
        /// <summary>
        /// Maps each direction to its opposite; NONE maps to itself.
        /// </summary>
        public static Dictionary<Dir,Dir> flipDir = new Dictionary<Dir, Dir>() {
            { Dir.UP, Dir.DOWN },
            { Dir.RIGHT, Dir.LEFT },
            { Dir.DOWN, Dir.UP },
            { Dir.LEFT, Dir.RIGHT},
            { Dir.NONE, Dir.NONE }
        };

        public int n;
        public Coin coin;
        public Board board;
        public Tile swapLock;
        /// <summary>
        /// Direction of the last wrap, or NONE. It is reset at the start of each Move.
        /// </summary>
        public Dir wrap;

        public Player( int n, Coin coin, Board board )
        {
            this.n = n;
            this.coin = coin;
            this.board = board;
        }

        public void Move( Dir dir )
        {
            Tile tile = board.tiles[ coin.n ];
            int n = coin.n;
            wrap = Dir.NONE;

            switch( dir )
            {
                case Dir.UP: if( tile.up != null && tile.up.locked == 0 && !tile.up.coin.locking ) n = tile.up.n; break;
                case Dir.RIGHT: if( tile.right != null && tile.right.locked == 0 && !tile.right.coin.locking ) n = tile.right.n; break;
                case Dir.DOWN: if( tile.down != null && tile.down.locked == 0 && !tile.down.coin.locking ) n = tile.down.n; break;
                case Dir.LEFT: if( tile.left != null && tile.left.locked == 0 && !tile.left.coin.locking ) n = tile.left.n; break;
            }

            if( n != coin.n )
            {
                Tile target = board.tiles[ n ];

                // Pushable coins are not swapped. The board wraps coins along the direction
                // instead, and if that fails the player stays where it is.
                if( target.coin.canPush )
                {
                    if( board.WrapCoins( target.n, dir ) ) wrap = dir;
                    else n = coin.n;
                }
                else
                {
                    board.SwapCoins( coin.n, n );

                    // The coin on the tile named by coinSwap.b is marked swapped and remembered.
                    // Match.ResolveMatch prefers that coin when choosing a special.
                    swapLock = board.tiles[ board.coinSwap.b.n ];
                    swapLock.coin.swapped = true;
                }
            }
        }

        public Tile targetTile( Dir dir )
        {
            Tile tile = board.tiles[ coin.n ];

            switch( dir )
            {
                case Dir.UP: return tile.up;
                case Dir.RIGHT: return tile.right;
                case Dir.DOWN: return tile.down;
                case Dir.LEFT: return tile.left;
            }

            return null;
        }

        public int GetNeighbour()
        {
            Tile tile = board.tiles[ coin.n ];
            int n = coin.n;

            // Directions are plucked at random from a copy of DIRS until an open neighbour is
            // found. If there is none, the player's own index comes back.
            List<Dir> dirs = new List<Dir>( DIRS );

            while( dirs.Count > 0 )
            {
                switch( XorRandom.Pluck( dirs ) )
                {
                    case Dir.UP: if( tile.up != null && tile.up.locked == 0 && !tile.up.coin.locking ) n = tile.up.n; break;
                    case Dir.RIGHT: if( tile.right != null && tile.right.locked == 0 && !tile.right.coin.locking ) n = tile.right.n; break;
                    case Dir.DOWN: if( tile.down != null && tile.down.locked == 0 && !tile.down.coin.locking ) n = tile.down.n; break;
                    case Dir.LEFT: if( tile.left != null && tile.left.locked == 0 && !tile.left.coin.locking ) n = tile.left.n; break;
                }

                if( n != coin.n ) break;
            }

            return n;
        }

        /// <summary>
        /// Returns false only when all four directions are blocked. A side counts as blocked when
        /// it has no tile, or when its tile is unlocked but holds a locking coin; with
        /// lockObjective, a locked tile also blocks. E.g. an edge tile with locking coins on its
        /// other three sides returns false.
        /// </summary>
        public bool CanMove( bool lockObjective )
        {
            Dir lockedDirs = Dir.NONE;

            Tile tile = board.tiles[ coin.n ];

            if( lockObjective )
            {
                if( tile.up == null || tile.up.locked > 0 ) lockedDirs |= Dir.UP;
                if( tile.right == null || tile.right.locked > 0 ) lockedDirs |= Dir.RIGHT;
                if( tile.down == null || tile.down.locked > 0 ) lockedDirs |= Dir.DOWN;
                if( tile.left == null || tile.left.locked > 0 ) lockedDirs |= Dir.LEFT;
            }

            if( tile.up == null || ( tile.up.locked == 0 && tile.up.coin.locking ) ) lockedDirs |= Dir.UP;
            if( tile.right == null || ( tile.right.locked == 0 && tile.right.coin.locking ) ) lockedDirs |= Dir.RIGHT;
            if( tile.down == null || ( tile.down.locked == 0 && tile.down.coin.locking ) ) lockedDirs |= Dir.DOWN;
            if( tile.left == null || ( tile.left.locked == 0 && tile.left.coin.locking ) ) lockedDirs |= Dir.LEFT;

            return lockedDirs != ( Dir.UP | Dir.RIGHT | Dir.DOWN | Dir.LEFT );
        }
    }
}
